/*
 * xUnit tests drive the real form against a fake HTTP server on loopback at the fixed port the app
 * config downloads from. Serve answers every connection with the same list. Worker posts results
 * through Invoke, and the test thread is the form thread, so Pump runs the message loop until a
 * condition holds. Start waits for the list to load, and Check selects an entry, clicks, and waits
 * until the button is re-enabled. Results reads the result panel's lines for assertions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DtwsNetDiagnotor.Tests
{
    // The form's FormClosed handler ends the process, so no test closes a form.
    public class WorkerTests
    {
        // The port of ServerListUrl in this project's App.config.
        private const int nListPort = 18086;

        /// <summary>
        /// Each accepted connection gets a bare HTTP/1.0 200 reply with the list as body. Closing
        /// the client marks the body's end, so no Content-Length is needed.
        /// </summary>
        private static TcpListener Serve(string szList)
        {
            TcpListener tListener = new TcpListener(IPAddress.Loopback, nListPort);
            tListener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient tClient = tListener.AcceptTcpClient())
                        {
                            NetworkStream tStream = tClient.GetStream();
                            // One read is enough to consume the request, and its contents are
                            // ignored.
                            tStream.Read(new byte[4096], 0, 4096);
                            byte[] tReply = Encoding.UTF8.GetBytes("HTTP/1.0 200 OK\r\n\r\n" + szList);
                            tStream.Write(tReply, 0, tReply.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
            // The caller must Stop it; that makes AcceptTcpClient throw and ends the loop, which
            // lets another test bind the fixed port.
            return tListener;
        }

        /// <summary>
        /// Without DoEvents the worker's Invoke calls would block forever. After 30 s the final
        /// assert fails instead of hanging.
        /// </summary>
        private static void Pump(Func<bool> tDone)
        {
            Stopwatch tWatch = Stopwatch.StartNew();
            while (!tDone() && tWatch.Elapsed.TotalSeconds < 30)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.True(tDone());
        }

        private static T Find<T>(Form tForm, string szName) where T : Control
        {
            // Searches nested controls; indexing fails if no control has that name.
            return (T)tForm.Controls.Find(szName, true)[0];
        }

        private static ComboBox Combo(Form tForm)
        {
            return Find<ComboBox>(tForm, "ServerListComboBox");
        }

        // The result lines, oldest first.
        private static LinkLabel[] Results(Form tForm)
        {
            // Reversed because the panel's collection lists the newest line first.
            return Find<Panel>(tForm, "ResultPanel").Controls.Cast<LinkLabel>().Reverse().ToArray();
        }

        // Shows the form; its Shown handler runs InitDataOnStart.
        private static DtwsNetDiagnotorForm Start()
        {
            DtwsNetDiagnotorForm tForm = new DtwsNetDiagnotorForm();
            tForm.Show();
            // Three entries appear even when the download fails, so an enabled combo with at least
            // three items marks the end of loading.
            Pump(() => Combo(tForm).Items.Count >= 3 && Combo(tForm).Enabled);
            return tForm;
        }

        private static LinkLabel[] Check(Form tForm, int nIndex)
        {
            Combo(tForm).SelectedIndex = nIndex;
            Button tButton = Find<Button>(tForm, "DiagnotorButton");
            tButton.PerformClick();
            // Clicking disables the button at once; re-enabling it marks the end of the check.
            Assert.False(tButton.Enabled);
            Pump(() => tButton.Enabled);
            return Results(tForm);
        }

        [Fact]
        public void StartListsServersThenBattlefieldsAndSelectsTheLastChecked()
        {
            // The list has servers out of ID order, a malformed line and one battlefield. The
            // expected order keeps file order, then battlefields, with two that the list lacks.
            TcpListener tList = Serve("2,乙服,127.0.0.1,1\n坏行\n1,甲服,127.0.0.1,1\n-1,天梯战场,127.0.0.1,1\n");
            try
            {
                DtwsNetDiagnotorForm tForm = Start();
                Assert.Equal(new[] { "乙服", "甲服", "天梯战场", "瓦岗战场", "阴山战场" }, Combo(tForm).Items.Cast<string>());
                // Toggles between 0 and 1, so the persisted selection differs from the default
                // just shown.
                int nIndex = 1 - Combo(tForm).SelectedIndex;
                Check(tForm, nIndex);
                // A fresh form must preselect the entry saved to the registry by the check.
                Assert.Equal(nIndex, Combo(Start()).SelectedIndex);
            }
            finally
            {
                tList.Stop();
            }

            // With the server stopped, the download fails, leaving only battlefields and a single
            // error line.
            DtwsNetDiagnotorForm tDown = Start();
            Assert.Equal(new[] { "天梯战场", "瓦岗战场", "阴山战场" }, Combo(tDown).Items.Cast<string>());
            Assert.StartsWith("无法获取服务器列表", Results(tDown).Single().Text);
        }

        [Fact]
        public void CheckPassesAnOpenPortAndLinksTheFailureOfAClosedOne()
        {
            TcpListener tOpen = new TcpListener(IPAddress.Loopback, 0);
            tOpen.Start();
            int nOpenPort = ((IPEndPoint)tOpen.LocalEndpoint).Port;
            // The battlefield uses localhost, checking that its host comes from the list and
            // resolves through DNS.
            TcpListener tList = Serve("1,开放,127.0.0.1," + nOpenPort + "\n2,关闭,127.0.0.1,1\n-1,天梯战场,localhost," + nOpenPort + "\n");
            try
            {
                DtwsNetDiagnotorForm tForm = Start();
                LinkLabel[] tResults = Check(tForm, 0);
                Assert.StartsWith("开放", tResults[1].Text);
                // Seven lines with the header at index 1 show that no stage stopped early.
                Assert.Equal(7, tResults.Length);
                Assert.StartsWith("网络连接正常", tResults.Last().Text);
                Assert.Equal(100, Find<ProgressBar>(tForm, "DiagnotorProgress").Value);

                LinkLabel tFailure = Check(tForm, 1).Last();
                Assert.StartsWith("无法连接服务器端口 1", tFailure.Text);
                // The link target sits in Tag and comes from the test config's SolutionUrl.
                Assert.Equal("http://127.0.0.1:18086/solution.html", tFailure.Tag);
                // The link area must end exactly at the end of the text.
                Assert.Equal(tFailure.Text.Length, tFailure.LinkArea.Start + tFailure.LinkArea.Length);
                Assert.True(tFailure.LinkArea.Length > 0);
                Assert.True(Combo(tForm).Enabled && Find<Button>(tForm, "ResetWinSockBtn").Enabled);

                // A battlefield is checked at the address the list gives it; one the list lacks is not checked.
                tResults = Check(tForm, 2);
                Assert.StartsWith("天梯战场（localhost", tResults[1].Text);
                Assert.StartsWith("网络连接正常", tResults.Last().Text);
                // Index 3 is a battlefield missing from the list, so no stage runs.
                Assert.StartsWith("没有可检测的服务器：瓦岗战场", Check(tForm, 3).Last().Text);
            }
            finally
            {
                tList.Stop();
                tOpen.Stop();
            }
        }

        [Fact]
        public void DeleteTempFileRemovesTheDownloadedList()
        {
            TcpListener tList = Serve("1,甲服,127.0.0.1,1\n");
            try
            {
                DtwsNetDiagnotorForm tForm = Start();
                // Reflection reaches the form's private worker and its temp path.
                Worker tWorker = (Worker)typeof(DtwsNetDiagnotorForm).GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tForm);
                string szFile = (string)typeof(Worker).GetField("m_szTempFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tWorker);
                // The temp file holds only the body, without the reply's status line.
                Assert.Equal("1,甲服,127.0.0.1,1\n", File.ReadAllText(szFile));
                tWorker.deleteTempFile();
                Assert.False(File.Exists(szFile));
            }
            finally
            {
                tList.Stop();
            }
        }

        [Fact]
        public void ResetWinsockReportsWhetherNetshSucceeded()
        {
            DtwsNetDiagnotorForm tForm = Start();
            Button tButton = Find<Button>(tForm, "ResetWinSockBtn");
            string szPath = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // The stubs directory is four levels above the build output, and netsh is resolved
                // from there; success is expected.
                Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs")));
                tButton.PerformClick();
                // No Pump is needed because ResetWinsock runs synchronously inside the click, and
                // SetResult leaves a single line.
                Assert.Equal("网络设置已恢复，请重新启动计算机", Results(tForm).Single().Text);

                // netsh cannot be found, so Process.Start throws and the catch reports the
                // failure.
                Environment.SetEnvironmentVariable("PATH", "/nonexistent");
                tButton.PerformClick();
                Assert.StartsWith("恢复网络设置失败：", Results(tForm).Single().Text);
                Assert.True(tButton.Enabled);
            }
            finally
            {
                // PATH is process-wide, so it is restored even if an assert fails.
                Environment.SetEnvironmentVariable("PATH", szPath);
            }
        }
    }
}
