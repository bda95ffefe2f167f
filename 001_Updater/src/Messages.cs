/*
 * Shows the updater's fixed message boxes. AbortUpdate and ShowErrorMessage with exitOnError false
 * return to the caller. Every other method ends the process with exit code 0 once the box closes,
 * including after errors.
 */
using System;
using System.Windows.Forms;

namespace Updater
{
    class Messages
    {
        /// <summary>
        /// Returns true only when the user picks Yes. No is the default button, so pressing Enter
        /// keeps the wizard running.
        /// </summary>
        internal static bool AbortUpdate()
        {
            if (MessageBox.Show("Are you sure you wish to cancel the wizard?", "Abort", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                return true;
            }
            return false;
        }

        internal static void ShowUpdateDone()
        {
            MessageBox.Show("Your product has been successfully upated!", "Update complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.Exit(0);
        }

        internal static void NoUpdateFound()
        {
            MessageBox.Show("You are already using the newest version of your product", "No Updates found", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.Exit(0);
        }

        /// <summary>
        /// Always ends the process after the message.
        /// </summary>
        internal static void ShowErrorMessage(string message)
        {
            Messages.ShowErrorMessage(message, true);
        }

        /// <summary>
        /// Passing false lets the caller continue after the box, as the configuration reader does
        /// before returning null.
        /// </summary>
        internal static void ShowErrorMessage(string message, bool exitOnError)
        {
            MessageBox.Show("An error occured during the update process, your files have not been modified\n\n" + message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            if (exitOnError)
            {
                Environment.Exit(0);
            }
        }

        internal static void ShowUpdateDoneWithErrors()
        {
            MessageBox.Show("The update has been completed, however during the process one or more errors occured!", "Update complete", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Environment.Exit(0);
        }

        internal static void ShowUpdateDoneButNotAllFiles()
        {
            MessageBox.Show("The update for those files that you selected has been completed. The items you deselected are were left unchanged!", "Update complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.Exit(0);
        }

        internal static void ShowNoFilesUpdated()
        {
            MessageBox.Show("No files have been updated!", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Environment.Exit(0);
        }


    }
}
