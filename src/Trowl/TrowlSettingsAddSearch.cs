using System;
using System.Windows.Forms;

namespace Trowl
{
    /// <summary>
    /// Asks for a new search query. ChosenSearch holds the trimmed query once OK is chosen, and OK
    /// is offered only while the query is not empty.
    /// </summary>
    public partial class TrowlSettingsAddSearch : Form
    {
        public string ChosenSearch
        {
            get { return txtSearch.Text.Trim(); }
        }

        public TrowlSettingsAddSearch()
        {
            InitializeComponent();
        }

        private void txtSearch_TextChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = ChosenSearch != string.Empty;
        }
    }
}
