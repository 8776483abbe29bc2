/*
 * Shows a still image in a borderless window that is placed at a given screen area and sent behind
 * other windows. The first Update decodes the file, starts a background STA thread that runs the
 * form's message loop, and blocks until the form is activated or shown. Later updates repaint on
 * that thread through Invoke. Stop closes the form on its own thread and joins it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Threading;

using MultiMedia;
using ELLEDEX.SDK;
using ELLEDEX.COMMON;

namespace ELLEDEX.COMMON
{
  public class ImageForm : Form
  {
    /// <summary>
    /// Target screen area; it sets the window placement and is also the drawing size in OnPaint.
    /// </summary>
    private MM_AREA _dstRect;
    private System.Drawing.Image _image;
    private Thread _thread = null;
    private String _fileName = null;
    private object _openLock = new object();

    public ImageForm(MM_AREA rect, String fileName)
    {
      _dstRect = rect;
      _fileName = fileName;
      this.FormBorderStyle = FormBorderStyle.None;
      this.Activated += Form_Activated;
      // Without a window manager (Linux, Xvfb) the form is never activated: being shown places it too.
      this.Shown += Form_Activated;
    }

    private void Form_Activated(object sender, EventArgs e)
    {
      this.Top = _dstRect.mmTop;
      this.Left = _dstRect.mmLeft;
      this.Width = _dstRect.mmWidth;
      this.Height = _dstRect.mmHeight;
      this.SendToBack();
      // Wakes the Update call that is blocked in Monitor.Wait while the form thread starts.
      lock (this._openLock)
      {
        Monitor.PulseAll(_openLock);
      }
    }

    public Boolean NeedsUpdate(String fileName)
    {
      return !_fileName.Equals(fileName);
    }

    public void Update(String filePath)
    {
      if (!File.Exists(filePath)) return;
      using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
      {
        // An empty file leaves the current image and the thread unchanged.
        if (fs.Length == 0) return;
        // The decoded image is copied into a new Bitmap, so the stream image and the file can be
        // released when the using blocks end.
        using (System.Drawing.Image img = System.Drawing.Image.FromStream(fs)) _image = new Bitmap(img);
        fs.Close();
      }
      if (_thread == null)
      {
        _thread = new Thread(() => { Application.EnableVisualStyles(); Application.Run(this); });
        _thread.SetApartmentState(ApartmentState.STA);
        // The image does not keep the program running once it ends.
        _thread.IsBackground = true;

        // Starting the thread while holding the lock means the form thread cannot pulse before
        // this thread reaches Wait, which is what releases the lock.
        lock (_openLock)
        {
          _thread.Start();
          Monitor.Wait(_openLock);
        }
      }
      else
      {
        MethodInvoker action = delegate { this.Activate(); this.Refresh(); };
        this.Invoke(action);
      }
    }

    public void Stop()
    {
      if (_thread != null)
      {
        MethodInvoker action = delegate { this.Close(); };
        // Invoke runs Close on the form thread, which ends Application.Run there so that Join can
        // return.
        this.Invoke(action);
        _thread.Join();
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // The image is stretched to the target area's width and height, whatever its own size.
      if (_image != null) e.Graphics.DrawImage(_image, 0, 0, _dstRect.mmWidth, _dstRect.mmHeight);
      base.OnPaint(e);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.SuspendLayout();
      // 
      // ImageForm
      // 
      this.ClientSize = new System.Drawing.Size(284, 261);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "_ImageForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.ResumeLayout(false);

    }

    #endregion

  }
}
