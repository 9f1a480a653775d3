using System;
using System.Windows.Forms;
using sellavio.Tools;

namespace sellavio
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm { args = args });
        }
    }
}
