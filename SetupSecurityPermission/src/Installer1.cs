/*
 * Custom install action that reads the "folder", "file" and "removeFile" parameters passed to the
 * installer. It adds an Allow rule giving the well-known Everyone group Modify rights to the
 * folder and the file when each path is non-empty and exists. It then deletes the file named by
 * "removeFile" if it exists, and finally runs the base installation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SetupSecurityPermission
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        public Installer1()
        {
            InitializeComponent();
        }

        #region Installer interface methods

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            // Parameters not supplied come back as null, and the existence checks below skip them.
            String folder = Context.Parameters["folder"];
            String file = Context.Parameters["file"];
            var files = new List<String>();
            files.Add(file);
            var removeFiles = new List<String>();
            removeFiles.Add(Context.Parameters["removeFile"]);
            // The World SID needs no domain, so the second argument is null.
            SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            FileSystemAccessRule rule = new FileSystemAccessRule(everyone,
                        FileSystemRights.Modify, AccessControlType.Allow);
            // A missing folder is skipped silently instead of throwing from GetAccessControl.
            if (!String.IsNullOrEmpty(folder) && Directory.Exists(folder))
            {
                DirectorySecurity ds = Directory.GetAccessControl(folder);
                ds.AddAccessRule(rule);
                // AddAccessRule only changes the in-memory descriptor, so nothing reaches the disk
                // until SetAccessControl writes it back.
                Directory.SetAccessControl(folder, ds);
            }
            foreach (String f in files)
            {
                if (!String.IsNullOrEmpty(f) && File.Exists(f))
                {
                    FileSecurity fs = File.GetAccessControl(f);
                    fs.AddAccessRule(rule);
                    File.SetAccessControl(f, fs);
                }
            }
            foreach (String f in removeFiles)
            {
                // File.Exists returns false for a null path, so an absent "removeFile" parameter
                // causes no delete.
                if (File.Exists(f))
                {
                    try
                    {
                        // Any delete failure is swallowed, so the install carries on.
                        File.Delete(f);
                    }
                    catch (Exception) { }
                }
            }
            // Runs after the permission changes.
            base.Install(stateSaver);
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal.
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #endregion


        #region Private variables

        private System.ComponentModel.IContainer components = null;

        #endregion
    }
}
