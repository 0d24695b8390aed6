using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Xunit;

namespace SetupSecurityPermission.Tests
{
    public class Installer1Tests
    {
        // Runs the installer as InstallUtil does: a context from the command line, then Install.
        // The parameters go without the leading '/': .NET strips it, Mono's InstallContext keeps it
        // in the key (and lowercases values, hence the lowercase paths below).
        private static void Install(string folder, string file, string removeFile)
        {
            using (var installer = new Installer1())
            {
                installer.Context = new InstallContext(null, new[] { "folder=" + folder, "file=" + file, "removeFile=" + removeFile });
                installer.Install(new Hashtable());
            }
        }

        private static bool EveryoneMayModify(FileSystemSecurity security)
        {
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            foreach (FileSystemAccessRule rule in security.GetAccessRules(true, false, typeof(SecurityIdentifier)))
                if (rule.IdentityReference.Equals(everyone) && rule.AccessControlType == AccessControlType.Allow
                    && (rule.FileSystemRights & FileSystemRights.FullControl) == (FileSystemRights.Modify | FileSystemRights.Synchronize))
                    return true;
            return false;
        }

        [Fact]
        public void Install_OpensFolderAndFileToEveryone_DeletesRemoveFile_IgnoresMissingOne()
        {
            string root = Path.Combine(Path.GetTempPath(), "piro-ssp-" + Guid.NewGuid().ToString("N"));
            string folder = Path.Combine(root, "data"), file = Path.Combine(folder, "settings.xml"), old = Path.Combine(root, "old.tmp");
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, "x");
            File.WriteAllText(old, "x");
            try
            {
                bool accessRules;
                try { Directory.GetAccessControl(root); accessRules = true; }
                catch (PlatformNotSupportedException) { accessRules = false; } // Mono on Linux

                if (accessRules)
                {
                    Install(folder, file, old);
                    Assert.True(EveryoneMayModify(Directory.GetAccessControl(folder)));
                    Assert.True(EveryoneMayModify(File.GetAccessControl(file)));
                }
                else
                {
                    // No access rules here: an existing folder stops the install, nothing is removed.
                    Assert.Throws<PlatformNotSupportedException>(() => Install(folder, file, old));
                    Assert.True(File.Exists(old));
                    Install(null, null, old);
                }
                Assert.False(File.Exists(old));
                Install(null, null, old); // a removeFile that is not there is ignored
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
