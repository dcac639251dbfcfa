/*
 * Provides the installer's custom-action entry points: each logs its own name, hands the session
 * to the matching ActionHelper method and turns that method's true or false into Success or
 * Failure. ReadExistingValues and ReadLicenseKey build file paths from the APPDIR session property
 * directly, while the others resolve their inputs from CustomActionData. BackupCustomerConfig has
 * to run before MergeAndUpdateValuesToCustomerConfig, because the merge reads the backup copy when
 * one exists and deletes it afterwards.
 */
using AdvancedCustomAction.HelperObjects;
using AdvancedCustomAction.Logic;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;

namespace AdvancedCustomAction
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult BackupCustomerConfig(Session session)
        {
            session.Log("BackupCustomerConfig");
            if (ActionHelper.Backup(session))
            {
                return ActionResult.Success;
            }

            return ActionResult.Failure;
        }

        [CustomAction]
        public static ActionResult ReadExistingValues(Session session)
        {
            session.Log("ReadExistingValues");
            // A missing config file is not a failure here; values then come only from passed
            // parameters or stay empty.
            if (ActionHelper.ReadExistingValues(session, Path.Combine(session["APPDIR"], Constants.CUSTOMER_CONFIG_NAME)))
            {
                return ActionResult.Success;
            }

            return ActionResult.Failure;
        }

        [CustomAction]
        public static ActionResult MergeAndUpdateValuesToCustomerConfig(Session session)
        {
            session.Log("MergeAndUpdateValuesToCustomerConfig");
            if (ActionHelper.MergeAndUpdateValuesToCustomerConfig(session))
            {
                return ActionResult.Success;
            }

            return ActionResult.Failure;
        }

        [CustomAction]
        public static ActionResult ReadLicenseKey(Session session)
        {
            session.Log("ReadLicenseKey");
            // The key file sits in APPDIR next to the config file, and a passed P_LICENSEKEY takes
            // precedence over it.
            if (ActionHelper.ReadLicenseKey(session, Path.Combine(session["APPDIR"], Constants.TAX_KEY_FILE_NAME)))
            {
                return ActionResult.Success;
            }

            return ActionResult.Failure;
        }

        [CustomAction]
        public static ActionResult WriteLicenseKey(Session session)
        {
            session.Log("WriteLicenseKey");
            if (ActionHelper.WriteLicenseKey(session))
            {
                return ActionResult.Success;
            }

            return ActionResult.Failure;
        }
    }
}
