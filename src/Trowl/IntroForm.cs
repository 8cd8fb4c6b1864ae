using System;
using System.Windows.Forms;

namespace Trowl
{
    /// <summary>
    /// Shown once to users of the old username and password login: accounts are now authorized
    /// with the Authorize Account button.
    /// </summary>
    public partial class IntroForm : Form
    {
        public IntroForm()
        {
            InitializeComponent();
        }
    }
}
