namespace ELLEDEX.WebView
{
  partial class Form_bar
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.TextBox addressBar;
    private Microsoft.Web.WebView2.WinForms.WebView2 webView21;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_bar));
      this.webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
      this.addressBar = new System.Windows.Forms.TextBox();
      ((System.ComponentModel.ISupportInitialize)(this.webView21)).BeginInit();
      this.SuspendLayout();
      // 
      // webView21
      // 
      this.webView21.CreationProperties = null;
      this.webView21.Location = new System.Drawing.Point(0, 20);
      this.webView21.Name = "webView21";
      this.webView21.Size = new System.Drawing.Size(640, 448);
      this.webView21.TabIndex = 2;
      this.webView21.ZoomFactor = 1D;
      // 
      // addressBar
      // 
      this.addressBar.Location = new System.Drawing.Point(0, 0);
      this.addressBar.Name = "addressBar";
      this.addressBar.Size = new System.Drawing.Size(640, 20);
      this.addressBar.TabIndex = 3;
      this.addressBar.KeyUp += new System.Windows.Forms.KeyEventHandler(this.AddrBarKeyUp);
      // 
      // Form_bar
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(640, 468);
      this.Controls.Add(this.addressBar);
      this.Controls.Add(this.webView21);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "Form_bar";
      this.ShowIcon = false;
      this.Text = "QuaneRio";
      ((System.ComponentModel.ISupportInitialize)(this.webView21)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
  }
}
