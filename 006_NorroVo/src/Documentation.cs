/*
 * Shows a fixed command reference for the client in a read-only window, and keeps the shared
 * static flag Program.m_doc_open true from construction until the form starts closing. The
 * constructor sets the flag, builds the controls, hooks the closing handler and then fills the
 * text box, so other code can read the flag to tell whether this window is open.
 */
using System.Windows.Forms;

namespace NorroVo
{
    public partial class Documentation : Form
    {
        public Documentation(Form parent)
        {
            // The flag is raised before the controls are built, and only the FormClosing handler
            // below clears it again.
            Program.m_doc_open = true;
            // InitializeComponent creates textBoxDocumentation, so it has to run before the Text
            // assignment below, which would otherwise hit a null field.
            this.InitializeComponent();
            // Without this subscription the flag would stay true after the window closes.
            this.FormClosing += new FormClosingEventHandler(this.Documentation_Closing);
            // The verbatim @ string keeps backslashes in paths such as c:\multimedia literal, and
            // shows each \r\n as the four printed characters that mark reply line breaks rather
            // than as real line breaks. The box has word wrap off and both scroll bars, so long
            // example lines scroll sideways instead of wrapping.
            textBoxDocumentation.Text =
@"
This NorroVo represents an example client of the BrabeMex.
Use action buttons 'CREATE' 'CLEAR' 'OPEN' and 'SAVE' to instruct the BrabeMex pointed to by the 'Usage' group of controls.
CREATE >> dependent on 'Create' group box control for 'Window' or 'Video Wall' create(s) window(s) using the URLs listed in the group control 'URL(s)' starting from the top.
Alternatively, type commands manually into the 'Command' group control and press 'Send Top Line Command'.

[id] represents an integer window identifier
Error format is returned as 'error=0x[error integer]' see mmStatus.h for further details

-OPEN >> open or update a window with a new video URL or web browser address
Example:
-OPEN=-url=stream:c:\multimedia\video\1.h264 -repeat -cache_video=1000 -x=10 -y=10 -w=640 -h=480
-OPEN=-url=browse:www.google.com -x=10 -y=10 -w=640 -h=480
-OPEN=-id=[id] -url=stream:c:\multimedia\video\2.h264 -repeat -cache_video=1000 -x=10 -y=10 -w=640 -h=480
Return:
    id=[id]

-CLOSE >> close a window
Example:
-CLOSE=-id=[id]
Return:
    id=[id]

-CLEAR >> close all window(s)
Example:
-CLEAR
Return:
    id=[id]\r\n
    id=[id]\r\n
    id=[id]\r\n
    etc.

-POSITION >> position a window on the desktop
Example:
-POSITION=-id=[id] -x=100 -y=100 -w=1280 -h=720
Return:
    id=[id]

-WINDOW >> set the state of a window
Example:
-WINDOW=-id=[id] -borders=1
-WINDOW=-id=[id] -hide
-WINDOW=-id=[id] -show
-WINDOW=-id=[id] -restore
-WINDOW=-id=[id] -minimize
-WINDOW=-id=[id] -maximize
Return:
    id=[id]

-SOURCE >> set parameters of the source
Example:
-SOURCE=-id=[id] -aspect_ratio=1  -render=0
Return:
    id=[id]

-PLAY >> set the play state of the session
Example:
-PLAY=-id=[id] -start_time=10 -end_time=100 -speed=3 -reverse=0
Return:
    id=[id]

-PAUSE >> pause the state of the session
Example:
-PAUSE=-id=[id]
    id=[id]

-DEWARP >> sets fisheye dewarping of the session
Example:
-DEWARP=-id=[id] -off | -ceiling | -desk | -wall
Return:
    id=[id]

-ZOOM >> zoom into a portion of the video window as a percentage, use -t=0 -l=0 -r=100 -b=100 to turn off zoom
Example:
-ZOOM=-id=[id] -t=20 -l=20 -r=60 -b=60
Return:
    id=[id]

-CHILD >> create a child window from an existing decoding parent window (saving resources)
a new window id will be returned on success for use with other commands such as zoom or dewarp
a child window can only be created from a parent window id and not from another child window id
Example:
-CHILD >> -id[id] -x=200 -y=200 -w=1280 -h=720 -borders=1
Return:
    id=[id]

-DEVICE >> set the system power state
Example:
-DEVICE=-power=restart
-DEVICE=-power=shutdown
Return:
    id=0
 
-LAYOUT >> open or save all window(s) and session states currently active to a layout file
Example:
-LAYOUT=-save=C:\multimedia\layouts\alarm.json 
-LAYOUT=-open=C:\multimedia\layouts\alarm.json
Return:
    id=[id]\r\n
    id=[id]\r\n
    id=[id]\r\n
    etc.

-INFO >> retrieve information about the system
Example:
-INFO=-desktop
Return:
    x=0\r\n
    y=0\r\n
    w=1920\r\n
    h=1080\r\n

-INPUT >> retrieve known setup and inputs configured at installation
Example:
-INPUT=-setup=1
Return:
   -bb=1\r\n
Example:
-INPUT=-bb=1
Return:
    url=rtsp://127.0.0.1/00001\r\n
    label=Car Park\r\n
    url=rtsp://127.0.0.1/00002\r\n
    label=Front Door\r\n
    bb=1\r\n
    url=rtsp://127.0.0.1/my_url\r\n
    label=Exit Door\r\n
    etc.

-CALLBACK >> register or unregister a TCP server address and port to allow callback communication.
          >> use case is for more than one client controlling the BrabeMex.
          >> commands are echoed to all other registered TCP Server endpoints. 
Example:
-CALLBACK=-server=1 -address=192.168.0.1 -port=9000
Example:
-CALLBACK=-server=0 -address=192.168.0.1 -port=9000
Return:
    id=0

-WEB >> send a http or https web request as 'post' or 'get' in the format 'plain text'
Example:
-WEB=-post=https://192.168.0.1:8000/my/api/call
Return:
    [web post response]
Example:
-WEB=-get=https://192.168.0.1:8000/my/api/call
Return:
    [web get response]
";
        }

        /// <summary>
        /// The parameter is typed as CancelEventArgs, the base of FormClosingEventArgs, which the
        /// FormClosingEventHandler delegate accepts through parameter contravariance. Cancel is
        /// left unset, so the close always goes ahead.
        /// </summary>
        private void Documentation_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing the flag here tells other code the window is closing, without waiting for
            // the form to be disposed.
            Program.m_doc_open = false;
        }
    }
}
