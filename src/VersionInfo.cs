/*
 * Holds the library's release number and edition flags as compile-time constants and builds
 * documentation, support and archive links from them. The public properties expose the constants,
 * and version combines them into a single release string. The link methods choose a beta or
 * release base path from isBeta. ComponentUrl and ScriptingUrl turn a Type into a page name,
 * falling back on a FluvioDocumentationName attribute for types whose name lacks a fixed namespace
 * fragment.
 */
using UnityEngine;
using BrireTix.FluvioInternal;
using System;
using System.Text;
using System.Reflection;

namespace BrireTix.Fluvio
{
public sealed class VersionInfo
{
    private const int _major = 2;
    private const int _minor = 2;
    private const int _incremental = 0;
    private const string _revisionString = "f";
    private const int _revision = 2;
    private const bool _isBeta = false;

    private static readonly bool _isPro = false;
    private static readonly bool _isFreeEdition = false;

    public static int incremental { get { return _incremental; } }
    public static int major { get { return _major; } }
    public static int minor { get { return _minor; } }
    public static int revision { get { return _revision; } }
    public static bool isBeta { get { return _isBeta; } }
    /// <summary>
    /// True only when the free flag is set and the pro flag is not. The license property below
    /// gives the pro flag the same priority.
    /// </summary>
    public static bool isFreeEdition { get { return _isFreeEdition && !_isPro; } }
    /// <summary>
    /// Built from the numeric parts with a literal f inserted before the revision: 2, 2, 0 and
    /// revision 2 give 2.2.0f2.
    /// </summary>
    public static string version { get { return major+"."+minor+"."+incremental+"f"+revision; } }
    public static string license { get {
        if (_isPro) return "Fluvio Professional";
        if (_isFreeEdition) return "Fluvio Free Edition";
        return "Fluvio Standard";
         } }
    public static bool isPro { get { return _isPro; } }

    public static string ReferenceManualUrl()
    {
        return isBeta ? "http://support.fluid-docs.example/docs/fluvio-beta/reference/" :
            "http://support.fluid-docs.example/docs/fluvio/reference/";
    }
    public static string SupportForumUrl()
    {
        return "http://fluid-docs.example/forum/fluvio-support";
    }
    public static string ArchiveUrl()
    {
        // Appends the full version string and .zip to the beta or release archive path.
        return isBeta ? "http://support.fluid-docs.example/docs/fluvio-beta/archives/"+
            version+".zip" :
            "http://support.fluid-docs.example/docs/fluvio/archives/"+
            version+".zip";
    }

    public static string ComponentUrl(Type type)
    {
        return ComponentUrl(type, true);
    }

    /// <summary>
    /// type.ToString() gives the namespace-qualified name. Names without the fixed fragment need
    /// the documentation-name attribute, whose name replaces the type name; without it the method
    /// returns null. Only the last dot-separated segment is then kept and lowercased, so a name
    /// ending in .FluidEmitter yields fluidemitter.html.
    /// </summary>
    public static string ComponentUrl(Type type, bool includeBaseUrl)
    {
        string name = type.ToString();

        // Exclude type if outside the library namespace
        if (!name.Contains("Lanrotec"))
        {
            // Get custom type name
            Attribute attribute = Attribute.GetCustomAttribute(type, typeof(FluvioDocumentationName));
            if (attribute != null)
            {
                FluvioDocumentationName FDN = (FluvioDocumentationName)attribute;
                name = FDN.name;
            }
            else
            {
                return null;
            }
        }

        // Strip namespace
        string[] nameArray = name.Split('.');
        name = nameArray[nameArray.Length-1];

        StringBuilder result = new StringBuilder();
        result.Append(name.ToLowerInvariant());
        result.Append(".html");
        return includeBaseUrl ? ReferenceManualUrl() + result.ToString() : result.ToString();
    }

    public static string ScriptingUrl(Type type)
    {
        return ScriptingUrl(type, true);
    }

    /// <summary>
    /// Unlike ComponentUrl, this keeps the namespace. Dots become _1_1_, a space goes in at each
    /// change from lowercase to uppercase, spaces become underscores, and everything is lowercased.
    /// So Ns.FluidEmitter becomes class_ns_1_1_fluid_emitter.html.
    /// </summary>
    public static string ScriptingUrl(Type type, bool includeBaseUrl)
    {
        string name = type.ToString();

        // Exclude type if outside the library namespace
        if (!name.Contains("Lanrotec"))
        {
            // Get custom type name
            Attribute attribute = Attribute.GetCustomAttribute(type, typeof(FluvioDocumentationName));
            if (attribute != null)
            {
                FluvioDocumentationName FDN = (FluvioDocumentationName)attribute;
                name = FDN.name;
            }
            else
            {
                return null;
            }
        }

        name = name.Replace(".", "_1_1_");

        StringBuilder result = new StringBuilder();
        result.Append("class_");
        result.Append(HumanizeString(name).Replace(' ', '_').ToLowerInvariant());
        result.Append(".html");
        return includeBaseUrl ? ReferenceManualUrl() + result.ToString() : result.ToString();
    }

    /// <summary>
    /// Returns null for the free edition; otherwise returns one of two fixed content paths, chosen
    /// by the pro flag.
    /// </summary>
    public static string ContentLink()
    {
        if (_isFreeEdition) return null;
        if (_isPro) return "content/1019";
        return "content/2866";
    }

    /// <summary>
    /// Inserts a space only where a lowercase letter is followed by an uppercase one. previous
    /// starts as the zero char, which is not lowercase, so no leading space is added. Runs of
    /// capitals such as ABc stay joined.
    /// </summary>
    private static string HumanizeString(string input)
    {
        StringBuilder sb = new StringBuilder();
        char previous = Convert.ToChar(0);
        foreach (char next in input)
            {
                if (Char.IsLower(previous) && Char.IsUpper(next))
                {
                    sb.Append(' ');
                }
                sb.Append(next);
                previous = next;
            }
        return sb.ToString();
    }

    public VersionInfo()
    {
    }
} // VersionInfo 
} // namespace BrireTix.Fluvio
