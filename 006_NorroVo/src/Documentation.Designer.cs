using System.Drawing;
using System.Windows.Forms;

namespace NorroVo
{
    partial class Documentation
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose( bool disposing )
        {
            if( disposing && (components != null) )
                components.Dispose();
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( Documentation ) );
            this.textBoxDocumentation = new TextBox();
            this.SuspendLayout();
            // textBoxDocumentation:
            this.textBoxDocumentation.Location = new Point( 13, 13 );
            this.textBoxDocumentation.Multiline = true;
            this.textBoxDocumentation.Name = "textBoxDocumentation";
            this.textBoxDocumentation.ReadOnly = true;
            this.textBoxDocumentation.ScrollBars = ScrollBars.Both;
            this.textBoxDocumentation.Size = new Size( 569, 236 );
            this.textBoxDocumentation.TabIndex = 0;
            this.textBoxDocumentation.WordWrap = false;
            // Documentation:
            this.AutoScaleDimensions = new SizeF( 6F, 13F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size( 595, 261 );
            this.Controls.Add( this.textBoxDocumentation );
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Icon = (( Icon )(resources.GetObject( "$this.Icon" )));
            this.MaximizeBox = false;
            this.Name = "Documentation";
            this.Text = "Documentation";
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        private TextBox textBoxDocumentation;
    }
}
