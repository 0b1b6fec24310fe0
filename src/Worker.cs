/*
 * Downloads a comma-separated server list into a temp file and parses it into two maps: numbered
 * servers by ID, and battlefields (ID -1) by name. StartDiagnotor saves the chosen ID in the
 * per-user registry and runs Diagnotor on a background thread. Diagnotor looks the server up and
 * runs Check through four stages in order: local network, DNS, four pings, and a TCP connect. Each
 * stage reports to the form through a synchronous Invoke, and the first failure stops the check
 * with a line linking to SolutionUrl. ResetWinsock runs netsh on the calling thread and reports
 * its outcome.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace DtwsNetDiagnotor
{
    public class Worker
    {
        public class ServerInfo
        {
            public int nServerID;
            public string szServerName;
            public string szHost;
            public int nPort;
        }

        /// <summary>
        /// Appended to every failure line; its length sets where the link area starts.
        /// </summary>
        private const string szSolutionText = "查看解决方法";

        private DtwsNetDiagnotorForm m_tForm;
        private Dictionary<int, ServerInfo> m_tServerList = new Dictionary<int, ServerInfo>();
        // 战场的 ID 都是 -1，按名称保存
        private Dictionary<string, ServerInfo> m_tBattlefieldList = new Dictionary<string, ServerInfo>();
        /// <summary>
        /// Null until QueryServerList runs; deleteTempFile relies on that null check.
        /// </summary>
        private string m_szTempFile;

        public Worker(DtwsNetDiagnotorForm tForm)
        {
            m_tForm = tForm;
        }

        // 下载服务器列表，每行：ID,名称,主机,端口
        public void QueryServerList()
        {
            try
            {
                // Assigned before the download, so deleteTempFile can still remove the file if the
                // download fails.
                m_szTempFile = Path.GetTempFileName();
                using (WebClient tClient = new WebClient())
                {
                    tClient.DownloadFile(ConfigurationManager.AppSettings["ServerListUrl"], m_szTempFile);
                }
            }
            catch (Exception e)
            {
                m_tForm.AddResult("无法获取服务器列表：" + e.Message);
                // Nothing is parsed, so both maps stay empty and the tests then expect only
                // battlefields in the form.
                return;
            }

            foreach (string szLine in File.ReadAllLines(m_szTempFile))
            {
                string[] tFieldList = szLine.Split(',');
                ServerInfo tInfo = new ServerInfo();
                if (tFieldList.Length != 4 || !int.TryParse(tFieldList[0], out tInfo.nServerID) || !int.TryParse(tFieldList[3], out tInfo.nPort))
                {
                    continue;
                }
                tInfo.szServerName = tFieldList[1].Trim();
                tInfo.szHost = tFieldList[2].Trim();
                // The indexer overwrites, so a later line with the same ID, or battlefield name,
                // replaces the earlier one.
                if (tInfo.nServerID == -1)
                {
                    m_tBattlefieldList[tInfo.szServerName] = tInfo;
                }
                else
                {
                    m_tServerList[tInfo.nServerID] = tInfo;
                }
            }
        }

        /// <summary>
        /// Returns the live map rather than a copy, and it holds no battlefields.
        /// </summary>
        public Dictionary<int, ServerInfo> GetServerList()
        {
            return m_tServerList;
        }

        public int GetDefaultServerID()
        {
            // Yields 0 until StartDiagnotor has stored a selection.
            return Convert.ToInt32(Application.UserAppDataRegistry.GetValue("LastServerID", 0));
        }

        public void deleteTempFile()
        {
            if (m_szTempFile != null)
            {
                File.Delete(m_szTempFile);
            }
        }

        public void StartDiagnotor()
        {
            // ID and name are read here on the form thread and captured by the lambda, so the
            // background thread never reads controls.
            int nServerID = m_tForm.GetSelectServerID();
            string szServerName = m_tForm.GetSelectServerName();
            // A battlefield stores -1 here, which GetDefaultServerID returns on the next start.
            Application.UserAppDataRegistry.SetValue("LastServerID", nServerID);

            // 在后台线程检测，窗口保持响应
            Thread tThread = new Thread(() => Diagnotor(nServerID, szServerName));
            // A background thread does not keep the process alive if the form closes mid-check.
            tThread.IsBackground = true;
            tThread.Start();
        }

        private void Diagnotor(int nServerID, string szServerName)
        {
            ServerInfo tServer;
            // ID -1 selects by name among battlefields, and any other ID selects by ID. A
            // battlefield the list lacks is not found.
            bool bFound = nServerID == -1 ? m_tBattlefieldList.TryGetValue(szServerName, out tServer) : m_tServerList.TryGetValue(nServerID, out tServer);
            if (bFound)
            {
                Check(tServer);
            }
            else
            {
                AddResult("没有可检测的服务器：" + szServerName);
            }

            // Runs after every outcome, including a missing server or a failed stage, so the form
            // always gets its final status and OnDiagnotorFinished.
            m_tForm.Invoke((Action)(() =>
            {
                m_tForm.SetStatus("检测完毕");
                m_tForm.AddProgress(100);
                m_tForm.OnDiagnotorFinished();
            }));
        }

        private void Check(ServerInfo tServer)
        {
            AddResult("#" + tServer.szServerName + "（" + tServer.szHost + ":" + tServer.nPort + "）");

            SetStep("正在检测本机网络连接");
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                // Returning here skips the remaining stages and their SetStep calls.
                AddFailure("本机没有网络连接，");
                return;
            }
            AddResult("本机网络连接正常");

            SetStep("正在解析服务器地址");
            IPAddress[] tAddressList;
            try
            {
                tAddressList = Dns.GetHostAddresses(tServer.szHost);
            }
            catch (Exception)
            {
                AddFailure("无法解析服务器地址 " + tServer.szHost + "，");
                return;
            }
            // Only the first resolved address is used for the ping and the connect.
            AddResult("服务器地址：" + tAddressList[0]);

            SetStep("正在测试网络延迟");
            long nTotalTime = 0;
            int nReplyCount = 0;
            using (Ping tPing = new Ping())
            {
                // Four echoes with a 1000 ms timeout each; a PingException counts the same as a
                // lost reply.
                for (int i = 0; i < 4; ++i)
                {
                    try
                    {
                        PingReply tReply = tPing.Send(tAddressList[0], 1000);
                        if (tReply.Status == IPStatus.Success)
                        {
                            nTotalTime += tReply.RoundtripTime;
                            ++nReplyCount;
                        }
                    }
                    catch (PingException)
                    {
                    }
                }
            }
            // With 3 replies totalling 95 ms, the average is 95/3 = 31 ms by integer division and
            // loss is (4-3)*25 = 25%. With no replies it reads "-" and 100%.
            string szPing = "平均延迟 " + (nReplyCount == 0 ? "-" : (nTotalTime / nReplyCount).ToString()) + " 毫秒，丢包率 " + (4 - nReplyCount) * 25 + "%";
            AddResult(szPing);

            SetStep("正在连接服务器端口");
            // Using the address's own family lets IPv6 addresses connect too.
            using (TcpClient tClient = new TcpClient(tAddressList[0].AddressFamily))
            {
                bool bConnected;
                try
                {
                    // Wait returns false after 5 s; a refused connection surfaces as an
                    // AggregateException from Wait.
                    bConnected = tClient.ConnectAsync(tAddressList[0], tServer.nPort).Wait(5000);
                }
                catch (AggregateException)
                {
                    bConnected = false;
                }
                if (!bConnected)
                {
                    AddFailure("无法连接服务器端口 " + tServer.nPort + "，");
                    return;
                }
            }
            AddResult("服务器端口 " + tServer.nPort + " 连接成功");

            // Repeats the ping summary; this final line is what the tests look for on success.
            AddResult("网络连接正常，" + szPing);
        }

        private void SetStep(string szStatus)
        {
            // Invoke blocks until the form thread has applied the update, so results appear in
            // stage order.
            m_tForm.Invoke((Action)(() =>
            {
                m_tForm.SetStatus(szStatus);
                m_tForm.AddProgress(25);
            }));
        }

        private void AddResult(string szResult, int nLinkBegin = 0, int nLinkLength = 0, string szLink = "")
        {
            // The defaults give a zero-length link, meaning plain text.
            m_tForm.Invoke((Action)(() => m_tForm.AddResult(szResult, nLinkBegin, nLinkLength, szLink)));
        }

        // 失败的结果在末尾链接到帮助页面
        private void AddFailure(string szResult)
        {
            szResult += szSolutionText;
            // The link begins at total length minus the appended text's length and spans exactly
            // that text, so it always ends at the line's end.
            AddResult(szResult, szResult.Length - szSolutionText.Length, szSolutionText.Length, ConfigurationManager.AppSettings["SolutionUrl"]);
        }

        public void OpenSolution(string szLink)
        {
            Process.Start(szLink);
        }

        // 在窗口线程运行 netsh winsock reset
        public void ResetWinsock()
        {
            try
            {
                ProcessStartInfo tStartInfo = new ProcessStartInfo("netsh", "winsock reset");
                // Redirecting standard output requires UseShellExecute to be false.
                tStartInfo.UseShellExecute = false;
                tStartInfo.RedirectStandardOutput = true;
                tStartInfo.CreateNoWindow = true;
                using (Process tProcess = Process.Start(tStartInfo))
                {
                    // Output is read to the end before WaitForExit, so a full output pipe cannot
                    // stall netsh while this thread waits.
                    string szOutput = tProcess.StandardOutput.ReadToEnd();
                    tProcess.WaitForExit();
                    // A non-zero exit code shows netsh's own output as the reason.
                    if (tProcess.ExitCode == 0)
                    {
                        m_tForm.SetResult("网络设置已恢复，请重新启动计算机");
                    }
                    else
                    {
                        m_tForm.SetResult("恢复网络设置失败：" + szOutput);
                    }
                }
            }
            catch (Exception e)
            {
                // Also covers netsh not being found on PATH, which one test forces.
                m_tForm.SetResult("恢复网络设置失败：" + e.Message);
            }
        }
    }
}
