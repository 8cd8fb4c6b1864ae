/*
 * Fills in the list's name and description when the window is built, then loads the members on a
 * background worker once the window is shown. The worker's result or error comes back to the UI
 * thread, where the members or an error message are displayed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;

namespace Trowl
{
    /// <summary>
    /// Shows a list's name, description and members. The members are fetched on a background
    /// worker when the window opens; nothing is changed.
    /// </summary>
    public partial class ListMemberships : Form
    {
        private TwitterList List;
        private TrowlTwitterAccount Account;

        public ListMemberships(TwitterList list, TrowlTwitterAccount account)
        {
            InitializeComponent();

            List = list;
            Account = account;
            lblListName.Text = list.FullName;
            lblDescription.Text = list.Description;
        }

        private void ListMemberships_Shown(object sender, EventArgs e)
        {
            // This starts on Shown rather than in the constructor, so the window is already
            // visible with "Retrieving members. . ." while the request runs.
            bwMembers.RunWorkerAsync();
        }

        private void bwMembers_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs off the UI thread. An exception thrown here becomes e.Error in the
            // completed handler.
            e.Result = Account.RetrieveListMembers(List);
        }

        private void bwMembers_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error is WebException)
                lblStatus.Text = TwitterConnection.GetError((WebException)e.Error);
            else if (e.Error != null)
                lblStatus.Text = "Could not read the list's members.";
            else
            {
                List<TwitterUser> members = (List<TwitterUser>)e.Result;
                lstMembers.Items.AddRange(members.ToArray());
                // For example, 1 gives "1 member" and 3 gives "3 members". The sorted ListBox
                // orders the added users itself.
                lblStatus.Text = members.Count + (members.Count == 1 ? " member" : " members");
            }
        }
    }
}
