namespace ELLEDEX.WebView
{
  partial class Form_no_bar
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_no_bar));
      this.webView21 = new Microsoft.Web.WebView2.WinForms.WebView2();
      ((System.ComponentModel.ISupportInitialize)(this.webView21)).BeginInit();
      this.SuspendLayout();
      // 
      // webView21
      // 
      this.webView21.CreationProperties = null;
      this.webView21.Location = new System.Drawing.Point(0, -1);
      this.webView21.Name = "webView21";
      this.webView21.Size = new System.Drawing.Size(640, 469);
      this.webView21.TabIndex = 2;
      this.webView21.ZoomFactor = 1D;
      // 
      // Form_no_bar
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(640, 468);
      this.Controls.Add(this.webView21);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "Form_no_bar";
      this.ShowIcon = false;
      this.Text = "QuaneRio";
      ((System.ComponentModel.ISupportInitialize)(this.webView21)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private Microsoft.Web.WebView2.WinForms.WebView2 webView21;
  }
}
