using System;
using System.Windows.Forms;

namespace NorroVo
{
    static class Program
    {
        /// <summary>
        /// Set while the one Documentation window is open (Documentation sets and clears it);
        /// Window brings that form to the front instead of making another.
        /// </summary>
        public static bool m_doc_open = false;
        public static Form m_documentationForm = null;

        /// <summary>
        /// Runs the Window against BrabeMex's TCP command port: 27015, or the port given as the
        /// first argument.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int port = 27015;
            int given;
            if (args.Length > 0 && int.TryParse(args[0], out given))
            {
                port = given;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Window(port));
        }
    }
}
