/*
 * Shows a multi-line message in a modal dialog by turning it into an HTML page for an embedded
 * browser. Text before a line's first colon is bolded, and http, https, mailto and file references
 * become links. Link clicks are cancelled inside the dialog and passed to the desktop, with file
 * links resolved against the folder of contentLocation. The static Show restores the bounds the
 * dialog had when it was last closed, and OK is both the accept and the cancel button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace PRITAVIO.Dialogs
{
	public class CopyMessageBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.WebBrowser webContent;
        private bool initWebContent;

        /// <summary>
        /// Shared by every instance; it stays empty until the first dialog closes, and Show applies
        /// it only once it is set.
        /// </summary>
        private static Rectangle LastBounds;

        private System.ComponentModel.Container components;

        /// <summary>
        /// Builds the dialog, shows it modally and disposes it; the call returns after the user
        /// closes it.
        /// </summary>
        public static void Show(IWin32Window parent, string contentLocation, string text)
		{
            CopyMessageBox dlg = new CopyMessageBox(contentLocation, text);
            if (!(LastBounds.IsEmpty))
                dlg.Bounds = LastBounds;

            dlg.ShowDialog(parent);
            dlg.Dispose();
		}

        public CopyMessageBox(string contentLocation, string content)
		{
			InitializeComponent();

            this.Text = Application.ProductName;

            System.Text.StringBuilder text = new System.Text.StringBuilder();

            // The style block sets a small Verdana font for the whole page.
            text.Append("<!DOCTYPE html>\n");
            text.Append("<html>\n");
            text.Append("<head>\n");
            text.Append("<style>\n");
            text.Append("BODY {\n");
            text.Append("font-family: verdana;\n");
            text.Append("font-size: 10px;\n");
            text.Append("}\n");
            text.Append("</style>\n");
            text.Append("</head>\n");
            text.Append("<body>\n");

            // Matches a scheme, any spaces after it, then one run of non-space characters, so a
            // link broken by a space after its colon is still found.
            string urlRegex = @"(https?:|mailto:|file:)\s*\S*";

            // Each line of the message, split on either line ending, becomes one HTML line ending
            // in a br tag; end marks how much of the line has already been written.
            foreach (string line in content.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None))
            {
                var urls = System.Text.RegularExpressions.Regex.Matches(line, urlRegex, 
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                int end = 0;

                // Text up to the first colon is bolded as a label, unless the colon is the first
                // character or lies in a link.
                int colon = line.IndexOf(":");
                if (colon > 0 && (urls.Count == 0 || colon < urls[0].Index))
                {
                    text.Append("<b>");
                    text.Append(System.Net.WebUtility.HtmlEncode(line.Substring(0, colon + 1)));
                    text.Append("</b>");
                    end = colon + 1;
                }

                // Plain text between links is HTML-encoded before each link is written.
                foreach (System.Text.RegularExpressions.Match url in urls)
                {
                    if (url.Index > end)
                    {
                        text.Append(System.Net.WebUtility.HtmlEncode(line.Substring(end, url.Index - end)));
                    }

                    var link = line.Substring(url.Index, url.Length);
                    // Removes the spaces the pattern allowed, joining the scheme to the rest of
                    // the link.
                    link = link.Replace(" ", "");
                    
                    if (link.StartsWith("file:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A file link is percent-decoded and made absolute against
                        // contentLocation's folder, then given the show: prefix that the
                        // Navigating handler strips. For "file:a%20b.txt" the target is "a b.txt"
                        // in that folder.
                        var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(contentLocation), Uri.UnescapeDataString(link.Substring(5)));
                        text.Append("<a href=\"show:" + new Uri(path).AbsoluteUri + "\">");
                    }
                    else
                    {
                        text.Append("<a href=\"" + System.Net.WebUtility.HtmlEncode(link) + "\">");
                    }

                    // The link text drops the mailto: and file: prefixes and shows file paths
                    // decoded; other links are shown in full.
                    if (link.StartsWith("mailto:", StringComparison.InvariantCultureIgnoreCase))
                        text.Append(System.Net.WebUtility.HtmlEncode(link.Substring(7)));
                    else if (link.StartsWith("file:", StringComparison.InvariantCultureIgnoreCase))
                        text.Append(System.Net.WebUtility.HtmlEncode(Uri.UnescapeDataString(link.Substring(5))));
                    else
                        text.Append(System.Net.WebUtility.HtmlEncode(link));

                    text.Append("</a>");

                    // Moves end past the link so the next plain text starts after it.
                    end = url.Index + url.Length;
                }

                // Writes out any text after the last link or label.
                if (end < line.Length)
                    text.Append(System.Net.WebUtility.HtmlEncode(line.Substring(end)));

                text.Append("<br>\n");
            }
            text.Append("</body>\n");
            text.Append("</html>\n");



            // Set before DocumentText so that the navigation this assignment starts gets past the
            // Navigating handler.
            initWebContent = true;
            webContent.DocumentText = text.ToString();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.btnOK = new System.Windows.Forms.Button();
            this.webContent = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(300, 208);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            // 
            // webContent
            // 
            this.webContent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webContent.Location = new System.Drawing.Point(12, 12);
            this.webContent.MinimumSize = new System.Drawing.Size(20, 20);
            this.webContent.Name = "webContent";
            this.webContent.Size = new System.Drawing.Size(363, 190);
            this.webContent.TabIndex = 1;
            this.webContent.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webContent_Navigating);
            // 
            // CopyMessageBox
            // 
            this.AcceptButton = btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = btnOK;
            this.ClientSize = new System.Drawing.Size(387, 238);
            this.ControlBox = false;
            this.Controls.Add(this.webContent);
            this.Controls.Add(this.btnOK);
            this.Name = "CopyMessageBox";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CopyMessageBox";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CopyMessageBox_FormClosing);
            this.Load += new System.EventHandler(this.CopyMessageBox_Load);
            this.Resize += new System.EventHandler(this.CopyMessageBox_Resize);
            this.ResumeLayout(false);

		}
		#endregion

		private void CopyMessageBox_Load(object sender, System.EventArgs e)
		{
		}

		private void CopyMessageBox_Resize(object sender, System.EventArgs e)
		{
            // Keeps the OK button centred across the form's width as the form is resized.
            btnOK.Left = (this.Width - btnOK.Width) / 2;
		}

        private void webContent_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Setting DocumentText causes one navigation that must proceed, and the flag lets only
            // that one through. Every later navigation is cancelled and its URL handed to
            // the desktop's opener, so links open outside the dialog.
            if (initWebContent)
            {
                initWebContent = false;
                return;
            }

            // The show: prefix is removed so the desktop receives the plain file URI; a failure to
            // open is ignored and the dialog stays open.
            e.Cancel = true;
            var url = e.Url.ToString();
            if (url.StartsWith("show:"))
                url = url.Substring(5);
            try
            {
                VisualModel.OpenWithDesktop(url);
            }
            catch (Exception)
            {
            }

        }

        private void CopyMessageBox_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the current bounds for the next Show, whatever way the dialog was closed.
            LastBounds = Bounds;
        }
	}
}
