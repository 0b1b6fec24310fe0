/*
 * Runs a network-diagnosis window around a Worker that receives a reference to this form. When the
 * form is first shown, it fills the server list. The public methods let status, progress and
 * result lines be reported, and buttons hand work to the Worker. The combo box items and
 * m_tServerIDList are filled in parallel, so a selected index maps to a server ID. The three
 * interactive controls are disabled while work runs and are re-enabled afterwards.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;


namespace DtwsNetDiagnotor
{
    public partial class DtwsNetDiagnotorForm : Form
    {

        private Worker worker;
        /// <summary>
        /// The entry at position i is the ID for combo item i; the three fixed battlefield entries
        /// store -1.
        /// </summary>
        private List<int> m_tServerIDList;

        public void InitDataOnStart()
        {
            DiagnotorButton.Enabled = false;
            ServerListComboBox.Enabled = false;
            ResetWinSockBtn.Enabled = false;
            SetStatus("正在初始化");
            worker = new Worker(this);
            m_tServerIDList = new List<int>();

            // QueryServerList is called before GetServerList, whose dictionary feeds the combo
            // box.
            worker.QueryServerList();

            Dictionary<int, Worker.ServerInfo> tServerList = worker.GetServerList();
            if (tServerList.Count != 0)
            {
                int nLastTimeServerID = worker.GetDefaultServerID();

                // t counts the items added so far and index keeps the position of the default
                // server. For example, if the third pair's key matches, t is 3 at that moment and
                // index becomes 2. With no match, the first server stays selected.
                int index = 0;
                int t = 0;
                foreach (KeyValuePair<int, Worker.ServerInfo> pair in tServerList)
                {
                    ServerListComboBox.Items.Add(pair.Value.szServerName);
                    m_tServerIDList.Add(pair.Value.nServerID);

                    ++t;
                    if (pair.Key == nLastTimeServerID)
                    {
                        // default choose
                        index = t - 1;
                    }
                }
                // This is set only when servers exist. With an empty list nothing is selected, so
                // GetSelectServerID returns 0 until the user picks an item.
                ServerListComboBox.SelectedIndex = index;
            }

            // These entries follow the servers and get ID -1, so selecting one makes
            // GetSelectServerID return -1.
            ServerListComboBox.Items.Add("天梯战场");
            m_tServerIDList.Add(-1);

            ServerListComboBox.Items.Add("瓦岗战场");
            m_tServerIDList.Add(-1);

            ServerListComboBox.Items.Add("阴山战场");
            m_tServerIDList.Add(-1);

            DiagnotorButton.Enabled = true;
            ServerListComboBox.Enabled = true;
            ResetWinSockBtn.Enabled = true;
            SetStatus("");

            // When the last command-line argument is "runresetwinsock", the Winsock reset runs
            // right after initialization without a click.
            string[] tCommandList = Environment.GetCommandLineArgs();
            if (tCommandList.Length > 0 && tCommandList[tCommandList.Length - 1] == "runresetwinsock")
            {
                OnWinSockBtnClick();
            }
        }

        /// <summary>
        /// Re-enables the three controls that DiagnotorButton_Click disabled.
        /// </summary>
        public void OnDiagnotorFinished()
        {
            DiagnotorButton.Enabled = true;
            ServerListComboBox.Enabled = true;
            ResetWinSockBtn.Enabled = true;
        }

        public DtwsNetDiagnotorForm()
        {
            InitializeComponent();

            // 请用对panel拖动滚轮事件控制滚动条的滚动
            MouseWheel += new MouseEventHandler(Panel_MouseWheel);
        }

        /// <summary>
        /// The wheel event is raised on the form, so its point is converted to screen coordinates.
        /// The panel scrolls only when the cursor lies inside its display rectangle.
        /// </summary>
        private void Panel_MouseWheel(object sender, MouseEventArgs e)
        {
            Point screenPoint = new Point(e.X, e.Y);
            Point offset = PointToScreen(Point.Empty);
            screenPoint.Offset(offset.X, offset.Y);
            if (ResultPanel.RectangleToScreen(ResultPanel.DisplayRectangle).Contains(screenPoint))
            {
                // A positive Delta scrolls up. For example, a scroll value of 240 with a Delta of
                // 120 moves to 120.
                ResultPanel.AutoScrollPosition = new Point(0, ResultPanel.VerticalScroll.Value - e.Delta);
            }
        }

        // 设置文字状态文字
        public void SetStatus(string szStatus)
        {
            StatusLabel.Text = szStatus;
        }

        // 增加进度
        public void AddProgress(int nValue)
        {
            // The sum is clamped into [Minimum, Maximum], because ProgressBar.Value throws outside
            // that range. For example, Value 95 plus 10 with Maximum 100 gives 100.
            nValue = DiagnotorProgress.Value + nValue;
            nValue = Math.Min(DiagnotorProgress.Maximum, nValue);
            nValue = Math.Max(DiagnotorProgress.Minimum, nValue);

            DiagnotorProgress.Value = nValue;
        }

        // 设置结果
        public void SetResult(string szResult, int nLinkBegin = 0, int nLinkLength = 0, string szLink = "")
        {
            // The old labels are copied out first so that, after the panel is cleared, each label
            // and the font created for it in AddResult can be disposed.
            Control[] tOldLabels = new Control[ResultPanel.Controls.Count];
            ResultPanel.Controls.CopyTo(tOldLabels, 0);
            ResultPanel.Controls.Clear();
            foreach (Control tLabel in tOldLabels)
            {
                Font tFont = tLabel.Font;
                tLabel.Dispose();
                tFont.Dispose();
            }
            AddResult(szResult, nLinkBegin, nLinkLength, szLink);
        }

        // 增加结果
        public void AddResult(string szResult, int nLinkBegin = 0, int nLinkLength = 0, string szLink = "")
        {
            LinkLabel label = new LinkLabel();
            // Every '#' is removed, not just the leading one, and the line is shown as a 12pt bold
            // underlined heading.
            if (szResult.StartsWith("#"))
            {
                label.Text = szResult.Replace("#", "");
                label.Font = new Font(label.Font.FontFamily, 12, FontStyle.Bold | FontStyle.Underline);
            }
            else
            {
                label.Text = szResult;
                label.Font = new Font(label.Font.FontFamily, 9, FontStyle.Regular);
            }

            // The defaults (0, 0) give no link. Tag keeps szLink for LinkLabel_LinkClicked.
            label.LinkArea = new LinkArea(nLinkBegin, nLinkLength);
            label.LinkClicked += new LinkLabelLinkClickedEventHandler(LinkLabel_LinkClicked);
            label.Tag = szLink;
            // With top docking, BringToFront docks the newest label last, so it appears below the
            // earlier ones. The scroll then jumps to the bottom to show it.
            label.Dock = DockStyle.Top;
            ResultPanel.Controls.Add(label);
            label.BringToFront();

            ResultPanel.VerticalScroll.Value = ResultPanel.VerticalScroll.Maximum;
        }
        private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var label = sender as LinkLabel;
            worker.OpenSolution(label.Tag.ToString());
        }

        public int GetSelectServerID()
        {
            // Returns 0 when nothing is selected.
            int index = ServerListComboBox.SelectedIndex;
            if (index < 0)
            {
                return 0;
            }
            return m_tServerIDList[index];
        }
        public string GetSelectServerName()
        {
            object selected = ServerListComboBox.SelectedItem;
            if (selected == null)
            {
                return "";
            }
            return selected.ToString();
        }

        private void DiagnotorButton_Click(object sender, EventArgs e)
        {
            // Results and status are cleared, controls stay disabled until OnDiagnotorFinished,
            // and progress restarts at zero.
            SetResult("");
            SetStatus("");
            DiagnotorButton.Enabled = false;
            ServerListComboBox.Enabled = false;
            ResetWinSockBtn.Enabled = false;
            this.Focus();

            DiagnotorProgress.Value = 0;

            worker.StartDiagnotor();
        }

        private void DtwsNetDiagnotorForm_Click(object sender, EventArgs e)
        {
            // 让键盘事件失效
            this.Focus();
        }

        private void DiagnotorProgress_Click(object sender, EventArgs e)
        {

        }

        private void DtwsNetDiagnotorForm_Load(object sender, EventArgs e)
        {

        }

        private void DtwsNetDiagnotorForm_OnShown(object sender, EventArgs e)
        {
            InitDataOnStart();
        }

        private void DtwsNetDiagnotorForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Temp files are removed before Environment.Exit ends the process.
            worker.deleteTempFile();

            //强制结束进程
            Environment.Exit(0);
        }

        private void ResetWinSockBtn_Click(object sender, EventArgs e)
        {
            OnWinSockBtnClick();
        }

        /// <summary>
        /// ResetWinsock runs on the UI thread, so the controls come back only after it returns.
        /// </summary>
        private void OnWinSockBtnClick()
        {
            DiagnotorButton.Enabled = false;
            ServerListComboBox.Enabled = false;
            ResetWinSockBtn.Enabled = false;
            worker.ResetWinsock();
            DiagnotorButton.Enabled = true;
            ServerListComboBox.Enabled = true;
            ResetWinSockBtn.Enabled = true;
        }
    }
}
