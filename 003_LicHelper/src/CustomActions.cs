/*
 * Runs as a Windows Installer custom action that reads a delimited parameter string from the
 * ACTPROP property and passes the fields to MLicHelper.Activate. It stores the activation result
 * name in ACTRES. When activation or reactivation succeeds with a non-empty license text, it
 * writes that text to a file under the common application data folder.
 */
using System;
using System.Collections.Generic;
using Microsoft.Deployment.WindowsInstaller;
using System.IO;

namespace LicHelper
{
    public class CustomActions
    {
        /*
         CustomActionData values:
         [0]-> Activation Provider
         [1]-> Serial number
         [2]-> Company name
         [3]-> User name
         [4]-> User Email
         [5]-> Hostname
         [6]-> Proxy
         [7]-> Optional: present if reactivation permitted 
        */
        [CustomAction]
        public static ActionResult CustomAct(Session session)
        {
            session.Log("Begin CustomAction1");
            string param = session["ACTPROP"];
            string[] cparams = GetCustomActionDataArguments(param);
            if (cparams == null) return ActionResult.Failure;
            // Fewer than seven fields means a required value is missing. Because the split removes
            // empty entries, a blank field shifts the later fields and can also trigger this
            // failure.
            if (cparams.Length < 7) return ActionResult.Failure;

            string provider = cparams[0].Trim();
            string sn = cparams[1].Trim();
            string company = cparams[2].Trim();
            string user = cparams[3].Trim();
            string uemail = cparams[4].Trim();
            string hostname = cparams[5].Trim();
            string proxy = cparams[6].Trim();
            bool reactiv;
            // An eighth field with any content turns reactivation on. Nine or more fields leave it
            // off.
            if (cparams.Length == 8)  reactiv = true; else  reactiv = false;
            string licFile = "";
            //export ACTRES
            MLicHelper.eActivateResult result = MLicHelper.Activate(sn, user, uemail, company, provider, hostname, reactiv, out licFile);
            
            // The enum name, for example "OkActivated", becomes the ACTRES property value for the
            // installer to read.
            session["ACTRES"] = result.ToString();
            //write online license file
            //COMMON_APPDATA
            if ((result == MLicHelper.eActivateResult.OkActivated || result == MLicHelper.eActivateResult.OkReactivated) 
                && licFile != null && licFile != string.Empty)
            {
                string ldir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                ldir = System.IO.Path.Combine(ldir, "BrinoVio");
                if (!System.IO.Directory.Exists(ldir)) System.IO.Directory.CreateDirectory(ldir);
                // WriteAllText overwrites any existing License.dtl.
                System.IO.File.WriteAllText(System.IO.Path.Combine(ldir, "License.dtl"), licFile);
            }
            // Success is returned whatever the activation outcome, so ACTRES is what distinguishes
            // the outcomes.
            return ActionResult.Success;
        }

        private static string[] GetCustomActionDataArguments(Session session)
        {
            if (session.CustomActionData.Keys.Count > 0)
            {
                string[] cad = new string[session.CustomActionData.Keys.Count];
                session.CustomActionData.Keys.CopyTo(cad, 0);
                // Only the first CustomActionData key is split into fields.
                return cad[0].Split(new string[] { "^+|**+|%|" }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return null;
            }
        }

        private static string[] GetCustomActionDataArguments(string param)
        {
            // The literal text "null" is treated the same as a missing value.
            if (param != null && param != string.Empty && param != "null")
            {
                return param.Split(new string[] { "^+|**+|%|" }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                return null;
            }
        }
    }
}
