/*
 * Runs one EdgeService for the life of the form: the Load event calls its Startup, and FormClosed
 * calls its Cleanup.
 */
using System;
using System.Windows.Forms;

namespace EgMC
{
    public partial class Form1 : Form
    {
        EdgeService service = new EdgeService();

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            service.Startup();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            service.Cleanup();
        }
    }
}
