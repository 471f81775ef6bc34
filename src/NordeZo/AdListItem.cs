/*
 * Shows a keyword as a toolbar split button whose drop-down holds a search entry and, once the
 * button is first clicked, up to five randomly chosen shopping ads read from an XML feed. Create
 * builds the button and its search entries and adds them to the engine's toolbar. The first click
 * starts a worker thread running ReadAdsData, which fills alAds and sets blnXmlReadCompleted. A
 * 500 ms UI timer polls that flag and then calls MakeDropDownItems to add the ad rows. Every
 * clickable element keeps its target address in Tag, and each click handler closes the drop-down
 * and passes that address to engine.SmartNavigate.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.Web;
using System.Diagnostics;
using System.Collections;

namespace NordeZo
{
    class AdListItem: BaseToolbarItem
    {
        /// <summary>
        /// The one toolbar item this class owns. Its drop-down holds the search entry, a separator
        /// and then the ad rows.
        /// </summary>
        private ToolStripSplitButton linkListButton;

        #region 광고목록
        /// <summary>
        /// Set on the first button click so the feed is requested at most once per instance.
        /// </summary>
        bool blnTryGetAdData;
        /// <summary>
        /// Written by the worker thread and polled by the timer. It becomes true only when the
        /// whole feed is parsed without an exception.
        /// </summary>
        bool blnXmlReadCompleted;
        /// <summary>
        /// AdInfo records parsed from the feed. MakeDropDownItems removes each record it displays.
        /// </summary>
        ArrayList alAds = new ArrayList();

        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread that owns the drop-down controls.
        /// </summary>
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        #endregion

        internal AdListItem(NordeZo engine, string keyword, string hint, string url, Image img)
            : base(engine, img)
        {
            // Runs after the base constructor has stored img, which Create reads back through
            // this.Image.
            Create(keyword, hint, url);
        }

        #region 키워드 등록 버튼 생성
        public override ToolbarItemType TypeID
        {
            get { return ToolbarItemType.AdList; }
        }

        /// <summary>
        /// The search entry is added before the button joins the toolbar, so it always sits at the
        /// top of the drop-down, ahead of any ad rows added later.
        /// </summary>
        public void Create(string strKeyword, string buttonTooltip, string strUrl)
        {
            linkListButton = new ToolStripSplitButton();
            linkListButton.Image = this.Image;
            linkListButton.ImageAlign = ContentAlignment.MiddleLeft;
            linkListButton.ImageScaling = ToolStripItemImageScaling.None;
            linkListButton.Text = strKeyword;
            linkListButton.ToolTipText = buttonTooltip;
            linkListButton.DropDown.AutoClose = true;
            // ButtonClick fires only for the main part of the split button. That handler opens the
            // drop-down itself and starts the ad fetch.
            linkListButton.ButtonClick += new EventHandler(linkListButton_Click);
            AddDropDownSearchItem(strKeyword);

            items.Add(linkListButton);

            // items is the inherited list, and every entry in it is added to the engine's toolbar.
            engine.Toolbar.Items.AddRange(items.ToArray());
        }
        #endregion

        #region 광고링크 드랍다운 관련
        private void timer_Tick(object sender, EventArgs e)
        {
            // The timer stops before the rows are built, so the rows are added only once.
            if (blnXmlReadCompleted)
            {
                timer.Stop();
                MakeDropDownItems();
            }
        }

        /// <summary>
        /// Runs on the worker thread and writes its results into adListItem. For each shopping
        /// element it reads the child elements in a fixed order. ReadToFollowing moves to the named
        /// element, the Read that follows steps onto its text node, and that node's Value is taken.
        /// </summary>
        private void ReadAdsData(string strKeyword, AdListItem adListItem)
        {
            #region 변수 선언
            string wMall = null;
            string wProduct = null;
            string wPrice = null;
            string wCupon = null;
            string wDelivery = null;
            string wPoint = null;
            string wCard = null;
            string wimg60 = null;
            string wimg100 = null;
            string wimg150 = null;
            string wimg200 = null;
            string whref = null;
            #endregion

            // The keyword is URL-encoded before it goes into the query string.
            string strXmlUrl = string.Format("http://search.ilikeclick.com/search_xml.php?ec=YOUR_AFFILIATE_ID&charset=euc-kr&max=50&pt=15&query={0}", HttpUtility.UrlEncode(strKeyword));

            XmlTextReader xtr = new XmlTextReader(strXmlUrl);
            // With no resolver, external DTDs and entities in the response are not fetched.
            xtr.XmlResolver = null;
            try
            {
                xtr.Read();

                while (xtr.Read())
                {
                    // The loop ends when no further shopping element follows in the stream.
                    if (false == xtr.ReadToFollowing("shopping")) break;

                    xtr.ReadToFollowing("mall");
                    xtr.Read();
                    wMall = xtr.Value;

                    xtr.ReadToFollowing("product");
                    xtr.Read();
                    wProduct = xtr.Value;

                    xtr.ReadToFollowing("price");
                    xtr.Read();
                    wPrice = xtr.Value;

                    xtr.ReadToFollowing("cupon");
                    xtr.Read();
                    wCupon = xtr.Value;

                    xtr.ReadToFollowing("delivery");
                    xtr.Read();
                    wDelivery = xtr.Value;

                    xtr.ReadToFollowing("point");
                    xtr.Read();
                    wPoint = xtr.Value;

                    xtr.ReadToFollowing("card");
                    xtr.Read();
                    wCard = xtr.Value;

                    xtr.ReadToFollowing("img_60");
                    xtr.Read();
                    wimg60 = xtr.Value;

                    xtr.ReadToFollowing("img_100");
                    xtr.Read();
                    wimg100 = xtr.Value;

                    xtr.ReadToFollowing("img_150");
                    xtr.Read();
                    wimg150 = xtr.Value;

                    xtr.ReadToFollowing("img_200");
                    xtr.Read();
                    wimg200 = xtr.Value;

                    xtr.ReadToFollowing("target_url");
                    xtr.Read();
                    whref = xtr.Value;

                    // The ad's own address is URL-encoded and passed as a parameter of a redirect
                    // address. The redirect address is what a click navigates to.
                    whref = "http://ad.example/redirect.php?redirectUrl=" + HttpUtility.UrlEncode(whref);
                    adListItem.alAds.Add(new AdInfo(wMall, wProduct, wPrice, wCupon, wDelivery, wPoint, wCard, wimg60, wimg100, wimg150, wimg200, whref));
                }

                // Only reached after the loop finishes normally. If the read throws, the flag
                // stays false.
                adListItem.blnXmlReadCompleted = true;
            }
            catch (System.Exception error)
            {
                Trace.WriteLine(error.Message, "XML Read Error");
            }
            finally
            {
                // The reader is closed on success and on error alike.
                xtr.Close();
            }
        }

        /// <summary>
        /// Builds the top drop-down entry for the keyword, whose own click opens the first search
        /// address. Four submenu entries each carry another search site's address, and all five
        /// share tsmiSearch_Click.
        /// </summary>
        private void AddDropDownSearchItem(string strKeyword)
        {
            string strTargetUrl = string.Format("http://search.example/ilikeclick/?ec=YOUR_AFFILIATE_ID&MD=B&TT=검색&TP=4&BT=4&query={0}", strKeyword);
            ToolStripMenuItem tsi = new ToolStripMenuItem();
            tsi.Text = string.Format("\"{0}\" 검색", strKeyword);
            tsi.Tag = strTargetUrl;
            tsi.Click += new EventHandler(tsmiSearch_Click);

            strTargetUrl = string.Format("http://www.google.co.kr/search?complete=1&hl=ko&q={0}&lr=&aq=f&aqi=&aql=&oq=&gs_rfai=", HttpUtility.UrlEncode(strKeyword));
            ToolStripMenuItem gtsi = new ToolStripMenuItem();
            gtsi.Text = "구글에서 검색";
            gtsi.Tag = strTargetUrl;
            gtsi.Click += new EventHandler(tsmiSearch_Click);
            tsi.DropDownItems.Add(gtsi);

            strTargetUrl = string.Format("http://search.naver.com/search.naver?where=nexearch&sm=osd&ie=UTF-8&query={0}", HttpUtility.UrlEncode(strKeyword));
            gtsi = new ToolStripMenuItem();
            gtsi.Text = "네이버에서 검색";
            gtsi.Tag = strTargetUrl;
            gtsi.Click += new EventHandler(tsmiSearch_Click);
            tsi.DropDownItems.Add(gtsi);

            strTargetUrl = string.Format("http://search.daum.net/search?w=tot&q={0}", strKeyword);
            gtsi = new ToolStripMenuItem();
            gtsi.Text = "다음에서 검색";
            gtsi.Tag = strTargetUrl;
            gtsi.Click += new EventHandler(tsmiSearch_Click);
            tsi.DropDownItems.Add(gtsi);

            strTargetUrl = string.Format("http://search.nate.com/search/all.html?nq=&s=&sc=&afc=&j=&thr=frs&q={0}", strKeyword);
            gtsi = new ToolStripMenuItem();
            gtsi.Text = "네이트에서 검색";
            gtsi.Tag = strTargetUrl;
            gtsi.Click += new EventHandler(tsmiSearch_Click);
            tsi.DropDownItems.Add(gtsi);

            linkListButton.DropDownItems.Add(tsi);
            // The separator divides the search entry from the ad rows added later.
            linkListButton.DropDownItems.Add(new ToolStripSeparator());
        }

        private void tsmiSearch_Click(object sender, EventArgs e)
        {
            linkListButton.DropDown.Close();
            // Serves both the top search entry and its submenu entries, because all of them carry
            // their address in Tag.
            ToolStripMenuItem tsi = sender as ToolStripMenuItem;
            engine.SmartNavigate(tsi.Tag.ToString());
        }

        /// <summary>
        /// Draws ads without repeats: each pass picks a random index and then removes that record.
        /// With 12 ads, five rows are shown and seven records remain. With 3 ads, three rows are
        /// shown and the list ends empty.
        /// </summary>
        private void MakeDropDownItems()
        {
            // When called from timer_Tick the flag is already true, so this wait loop does not
            // run.
            while (false == blnXmlReadCompleted)
            {
                System.Threading.Thread.Sleep(1000);
                System.Windows.Forms.Application.DoEvents();
            }

            // With no ads, the drop-down keeps only the search entry and the separator.
            if (alAds.Count == 0) return;

            int itemCount = alAds.Count < 5 ? alAds.Count : 5;
            Trace.WriteLine("AdCount = " + itemCount);

            System.Random random = new System.Random();
            for (int i = 0; i < itemCount; i++)
            {
                int n = random.Next(alAds.Count);

                AdInfo aInfo = (AdInfo)alAds[n];
                AddDropDownItem(aInfo.Mall, aInfo.Product, aInfo.Price, aInfo.Coupon, aInfo.Delivery, aInfo.Point, aInfo.Card, aInfo.Img60, aInfo.Img100, aInfo.Img150, aInfo.Img200, aInfo.TargetUrl);

                // Removing the record shrinks alAds, so later picks choose only from ads not yet
                // shown.
                alAds.RemoveAt(n);
            }
        }

        /// <summary>
        /// Builds one ad row as a panel hosted in the drop-down. It holds a 46×46 thumbnail and, to
        /// its right, three stacked labels for mall, product and price. All four controls share the
        /// target address in Tag and the product name as tooltip.
        /// </summary>
        private void AddDropDownItem(string strMall, string strProduct, string strPrice, string strCoupon, string strDelivery, string strPoint, string strCard, string strImg60, string strImg100, string strImg150, string strImg200, string strTargetUrl)
        {
            // 드랍다운 Layout
            Panel panel = new Panel();
            panel.Dock = DockStyle.Fill;

            // Rows alternate colours by the current item count. After the search entry and
            // separator the count is 2, so the first ad row is white, the second grey and the
            // third white.
            if (linkListButton.DropDownItems.Count % 2 == 0)
            {
                panel.BackColor = Color.White;
            }
            else
            {
                panel.BackColor = Color.FromArgb(255, 230, 230, 230);
            }
            // Img60
            PictureBox pictureBoxImg60 = new PictureBox();
            pictureBoxImg60.Width = 46;
            pictureBoxImg60.Height = 46;
            pictureBoxImg60.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBoxImg60.BorderStyle = BorderStyle.None;
            pictureBoxImg60.Cursor = Cursors.Hand;
            pictureBoxImg60.ImageLocation = strImg60;
            pictureBoxImg60.Tag = strTargetUrl;
            pictureBoxImg60.Click += new EventHandler(image_Click);
            panel.Controls.Add(pictureBoxImg60);

            //wMall
            Label labelWmall = new Label();
            labelWmall.Text = strMall;
            labelWmall.Cursor = Cursors.Hand;
            // The thumbnail sits at Left 0 with width 46, so the labels start at x = 51.
            labelWmall.Left = pictureBoxImg60.Right + 5;
            labelWmall.ForeColor = Color.FromArgb(255, 0x88, 0x88, 0x88);
            labelWmall.Font = new Font(labelWmall.Font.Name, labelWmall.Font.SizeInPoints, FontStyle.Bold);
            labelWmall.Size = new Size(350, 15);
            labelWmall.Tag = strTargetUrl;
            labelWmall.Click += new EventHandler(label_Click);
            panel.Controls.Add(labelWmall);

            //product
            Label labelProduct = new Label();
            labelProduct.Text = strProduct;
            labelProduct.Cursor = Cursors.Hand;
            labelProduct.AutoEllipsis = true;
            labelProduct.Left = labelWmall.Left;
            // Each label is 15 high and placed 1 pixel below the previous one. The mall label is
            // at y 0, the product at 16 and the price at 32.
            labelProduct.Top = labelWmall.Bottom + 1;
            labelProduct.ForeColor = Color.FromArgb(255, 0x88, 0x88, 0x88);
            labelProduct.Font = new Font(labelProduct.Font.Name, labelProduct.Font.SizeInPoints);
            labelProduct.Size = new Size(350, 15);
            labelProduct.Tag = strTargetUrl;
            labelProduct.Click += new EventHandler(label_Click);
            panel.Controls.Add(labelProduct);

            //wprice
            Label labelPrice = new Label();
            labelPrice.Text = strPrice + "원";
            labelPrice.Cursor = Cursors.Hand;
            labelPrice.AutoEllipsis = true;
            labelPrice.Left = labelWmall.Left;
            labelPrice.ForeColor = Color.FromArgb(255, 0xf9, 0x42, 0x09);
            labelPrice.Font = new Font(labelPrice.Font.Name, labelPrice.Font.SizeInPoints);
            labelPrice.Top = labelProduct.Bottom + 1;
            labelPrice.Size = new Size(350, 15);
            labelPrice.Tag = strTargetUrl;
            labelPrice.Click += new EventHandler(label_Click);
            panel.Controls.Add(labelPrice);

            // A new ToolTip is created for each row, covering that row's four controls.
            ToolTip toolTip1 = new ToolTip();
            toolTip1.AutoPopDelay = 0;
            toolTip1.InitialDelay = 0;
            toolTip1.ReshowDelay = 500;
            toolTip1.ShowAlways = true;

            toolTip1.SetToolTip(pictureBoxImg60, strProduct);
            toolTip1.SetToolTip(labelWmall, strProduct);
            toolTip1.SetToolTip(labelProduct, strProduct);
            toolTip1.SetToolTip(labelPrice, strProduct);

            // ToolStripControlHost lets the ordinary panel sit in the drop-down as an item.
            ToolStripControlHost tsi = new ToolStripControlHost(panel);
            linkListButton.DropDownItems.Add(tsi);
        }

        /// <summary>
        /// The thumbnail and all labels use the same close-then-navigate pattern as the search
        /// entries.
        /// </summary>
        private void image_Click(object sender, EventArgs e)
        {
            linkListButton.DropDown.Close();
            PictureBox pictureBox = sender as PictureBox;
            engine.SmartNavigate(pictureBox.Tag.ToString());
        }

        private void label_Click(object sender, EventArgs e)
        {
            linkListButton.DropDown.Close();
            Label label = sender as Label;
            engine.SmartNavigate(label.Tag.ToString());
        }

        private void linkListButton_Click(object sender, EventArgs e)
        {
            // Places the drop-down at the button's left edge, directly below its bottom. Bounds
            // are in toolbar coordinates and the drop-down's in screen coordinates.
            Point below = linkListButton.Owner.PointToScreen(new Point(linkListButton.Bounds.Left, linkListButton.Bounds.Top + linkListButton.Bounds.Height));
            linkListButton.DropDown.SetBounds(
            below.X,
            below.Y,
            linkListButton.DropDown.Width,
            linkListButton.DropDown.Height);

            linkListButton.DropDown.Visible = true;

            // Later clicks only reposition and show the drop-down.
            if (blnTryGetAdData) return;

            blnTryGetAdData = true;
            // The worker receives the button text as the keyword and this instance as the target
            // for its results.
            System.Threading.Thread thread = new System.Threading.Thread(() => { this.ReadAdsData(linkListButton.Text, this); });
            thread.Start();

            timer.Interval = 500;
            // The Tick handler is attached here only once, because this block runs only on the
            // first click.
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }
        #endregion
    }
}
