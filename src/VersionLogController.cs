/*
 * Holds build information set in the Inspector or through its properties. On Awake it writes that
 * information to the console as one framed, multi-line block through Debug.Log.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Text;

public class VersionLogController : MonoBehaviour
{
    [SerializeField]
    private string projectName;
    [SerializeField]
    private string version;
    [SerializeField]
    private string buildDate;
    [SerializeField]
    private string buildType;

    public string ProjectName
    {
        get
        {
            return projectName;
        }

        set
        {
            projectName = value;
        }
    }

    public string Version
    {
        get
        {
            return version;
        }

        set
        {
            version = value;
        }
    }

    public string BuildDate
    {
        get
        {
            return buildDate;
        }

        set
        {
            buildDate = value;
        }
    }

    public string BuildType
    {
        get
        {
            return buildType;
        }

        set
        {
            buildType = value;
        }
    }

    /// <summary>
    /// The log is written only once, here, so values assigned through the properties after Awake
    /// never appear in it.
    /// </summary>
    private void Awake()
    {
        // The whole block is built first so it shows up as a single console entry instead of six.
        StringBuilder builder = new StringBuilder();
        builder.Append("<-----------------------BUILD INFO------------------------->\n");
        // A null field prints as nothing after its label, because string concatenation treats null
        // as empty.
        builder.Append("Project : " + projectName + "\n");
        builder.Append("Build Version : " + version + "\n");
        builder.Append("Build Date : " + buildDate + "\n");
        builder.Append("Build Type : " + buildType + "\n");
        builder.Append("<---------------------------------------------------------->\n");

        Debug.Log(builder.ToString());
    }
}
