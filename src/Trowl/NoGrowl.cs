using System;
using System.Windows.Forms;

namespace Trowl
{
    /// <summary>
    /// Shown after login when Growl is not running. OK carries on without it; Cancel quits Trowl.
    /// </summary>
    public partial class NoGrowl : Form
    {
        public NoGrowl()
        {
            InitializeComponent();
        }
    }
}
