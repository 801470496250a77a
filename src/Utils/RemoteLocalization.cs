/*
 * Stores the settings for pulling localization data through an external Python script and runs
 * that script synchronously through python.exe. The arguments are built from the serialized
 * fields. Paths are made absolute under Application.dataPath, and every argument is quoted.
 * SyncRemoteLocalization blocks until the script exits, sends the script's stdout and then stderr
 * to the Unity log, and records the local time of the sync.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

namespace Utils
{
    [CreateAssetMenu(fileName = "RemoteLocalization", menuName = "Data/RemoteLocalization", order = 2)]
    public class RemoteLocalization : ScriptableObject
    {
        /// <summary>
        /// Hidden in the inspector but serialized, so the time survives between sessions. It is
        /// read through GetLastSyncDate.
        /// </summary>
        [HideInInspector]
        [SerializeField]
        private string lastSyncDate = "Never";

        [SerializeField]
        private string[] scopes;
        [SerializeField]
        private string spreadsheetId;
        [SerializeField]
        private string sheetId;
        [SerializeField]
        private string[] ranges;
        [SerializeField]
        private string xmlLocalesPath;
        [SerializeField]
        private string clientSecretPath;
        [SerializeField]
        private string localizationUtilityScriptPath;

        private Process process;

        /// <summary>
        /// Placeholder 0 is the script path and 1 to 6 are its options. MoveArgsToString fills all
        /// seven with quoted values.
        /// </summary>
        private string execCommandFormat = "{0} --scopes {1} --spreadsheet {2} --sheet {3} --ranges {4} --xml_locales_path {5} --client_secret_path {6}";

        public void SyncRemoteLocalization()
        {
            UnityEngine.Debug.Log(MoveArgsToString());

            process = new Process();
            // Redirecting stdout and stderr requires UseShellExecute to be false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.Arguments = MoveArgsToString();
            process.StartInfo.FileName = "python.exe";
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.Start();

            // Reads stderr in the background while stdout is read here, so that neither pipe fills up
            // and blocks the script; stdout, then stderr, end up in the Unity log.
            System.Threading.Tasks.Task<string> errorText = process.StandardError.ReadToEndAsync();
            ReadOutputStream(process.StandardOutput);
            UnityEngine.Debug.Log(errorText.Result);
            process.WaitForExit();
            process.Dispose();
            
            // Reached only after the process exits. The exit code is not checked, so a failed run
            // still updates the date.
            lastSyncDate = System.DateTime.Now.ToString();
        }

        private void ReadOutputStream(StreamReader stream)
        {
            // The using block disposes the process's stdout reader once it has been read to the
            // end.
            using (StreamReader reader = stream)
            {
                UnityEngine.Debug.Log(reader.ReadToEnd());
            }
        }

        private string MoveArgsToString()
        {
            return string.Format(execCommandFormat
                , QuoteArgument(Application.dataPath + "/" + localizationUtilityScriptPath)
                , QuoteArgument(StringArrayToString(scopes))
                , QuoteArgument(spreadsheetId)
                , QuoteArgument(sheetId)
                , QuoteArgument(StringArrayToString(ranges))
                , QuoteArgument(Application.dataPath + "/" + xmlLocalesPath)
                , QuoteArgument(Application.dataPath + "/" + clientSecretPath));
        }

        private static string QuoteArgument(string value)
        {
            // Embedded quotes are backslash-escaped, so a"b becomes "a\"b". A trailing backslash
            // is doubled so that it cannot escape the closing quote. Null becomes "".
            string escaped = (value ?? string.Empty).Replace("\"", "\\\"");

            if (escaped.EndsWith("\\"))
            {
                escaped += "\\";
            }

            return "\"" + escaped + "\"";
        }

        private string StringArrayToString(string[] array)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < array.Length; i++)
            {
                // Joins the elements with '|', so ["a", "b"] becomes "a|b" and an empty array
                // becomes "". A null array throws.
                builder.Append(array[i] + (i != array.Length-1 ? "|" : string.Empty));
            }

            return builder.ToString();
        }

        public string GetLastSyncDate()
        {
            return lastSyncDate;
        }
    }
}
