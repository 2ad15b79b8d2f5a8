/*
 * Turns four kinds of simulation components into flat JSON objects and restores them from such
 * JSON, using reflection over their instance fields. Serialize picks one of the SerializeX methods
 * by the object's runtime type. Each of those writes a version header and a fileType tag, then
 * CreateFields flattens the public and [SerializeField] private fields into the same dictionary,
 * which Json.Serialize turns into text. On loading, the DeserializeX methods parse the text and
 * reject files that are from a newer format version or carry the wrong fileType; only then does
 * DeserializeFields write values back. CreateFields and DeserializeFields must agree on key names,
 * because composite fields are split into dotted keys such as name.x.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BrireTix.Fluvio.MiniJSON;
using BrireTix.Fluvio.Attractors;
using BrireTix.Fluvio.Emitters;
using BrireTix.Fluvio.Plugins;
using UnityEngine;
namespace BrireTix.Fluvio
{
public static class FluvioSerialization
{
    /// <summary>
    /// The format version written to every file and the newest one accepted on load.
    /// CompareVersions reads it as three dot-separated integers, so it must keep that shape.
    /// </summary>
    private const string fileFormatVersion = "1.0.0";

    /// <summary>
    /// Header keys shared by every output. A serialized field named fileFormatVersion, generator,
    /// generatorVersion or fileType would make a later dict.Add throw ArgumentException for a
    /// duplicate key.
    /// </summary>
    private static void CreateVersionInfo(Dictionary<string, object> dict)
    {
        // Add version info
        dict.Add("fileFormatVersion", fileFormatVersion);
        dict.Add("generator", "Fluvio");
        // Stores the full release string, such as 2.2.0f2, for information only. The load-time
        // check reads fileFormatVersion, not this value.
        dict.Add("generatorVersion", VersionInfo.version);
    }

    /// <summary>
    /// The branch for each field is chosen by the field's current runtime value, not its declared
    /// type. For example, a field named pos that holds a Vector3 becomes three float entries:
    /// pos.x, pos.y and pos.z. Values that are Unity objects are left out. Everything else,
    /// including enums, strings, numbers and nulls, is stored as it is for the JSON writer.
    /// </summary>
    private static void CreateFields(object instance, Dictionary<string, object> dict)
    {
        // Loop through public fields
        FieldInfo[] fields = instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        // Only public instance fields are read here, so properties are never written.
        foreach (FieldInfo fInfo in fields)
        {
            // Types which must be converted to fields
            object value = fInfo.GetValue(instance);
            if (value is Vector2)
            {
                Vector2 vector2 = (Vector2) value;
                dict.Add(fInfo.Name + ".x", vector2.x);
                dict.Add(fInfo.Name + ".y", vector2.y);
            }
            else if (value is Vector3)
            {
                Vector3 vector3 = (Vector3) value;
                dict.Add(fInfo.Name + ".x", vector3.x);
                dict.Add(fInfo.Name + ".y", vector3.y);
                dict.Add(fInfo.Name + ".z", vector3.z);
            }
            else if (value is Vector4)
            {
                Vector4 vector4 = (Vector4) value;
                dict.Add(fInfo.Name + ".x", vector4.x);
                dict.Add(fInfo.Name + ".y", vector4.y);
                dict.Add(fInfo.Name + ".z", vector4.z);
                dict.Add(fInfo.Name + ".w", vector4.w);
            }
            else if (value is Bounds)
            {
                // A Bounds is stored as its center and size, six entries in all, which is exactly
                // what the Bounds(center, size) constructor in DeserializeFields needs to rebuild
                // it.
                Bounds bounds = (Bounds) value;
                dict.Add(fInfo.Name + ".center.x", bounds.center.x);
                dict.Add(fInfo.Name + ".center.y", bounds.center.y);
                dict.Add(fInfo.Name + ".center.z", bounds.center.z);
                dict.Add(fInfo.Name + ".size.x", bounds.size.x);
                dict.Add(fInfo.Name + ".size.y", bounds.size.y);
                dict.Add(fInfo.Name + ".size.z", bounds.size.z);
            }
            else if (value is Rect)
            {
                // A Rect is stored as xMin, yMin, width and height under the keys left, top, width
                // and height. Calling new Rect(left, top, width, height) on load rebuilds the same
                // rectangle: Rect(1, 2, 3, 4) round-trips to 1, 2, 3, 4.
                Rect rect = (Rect) value;
                dict.Add(fInfo.Name + ".left", rect.xMin);
                dict.Add(fInfo.Name + ".top", rect.yMin);
                dict.Add(fInfo.Name + ".width", rect.width);
                dict.Add(fInfo.Name + ".height", rect.height);
            }
            // Exclude Unity objects
            else if (!(value is UnityEngine.Object))
            {
                dict.Add(fInfo.Name, fInfo.GetValue(instance));
            }
        }

        // Loop through private fields with [SerializeField] attribute
        fields = instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
        // Non-public fields are written only when they carry [SerializeField], and they use the
        // same flattening rules as the public loop. Both loops must change together when a new
        // composite type is added.
        foreach (FieldInfo fInfo in fields)
        {
            Attribute attribute = Attribute.GetCustomAttribute(fInfo, typeof (SerializeField));
            if (attribute != null)
            {
                // Types which must be converted to fields
                object value = fInfo.GetValue(instance);
                if (value is Vector2)
                {
                    Vector2 vector2 = (Vector2) value;
                    dict.Add(fInfo.Name + ".x", vector2.x);
                    dict.Add(fInfo.Name + ".y", vector2.y);
                }
                else if (value is Vector3)
                {
                    Vector3 vector3 = (Vector3) value;
                    dict.Add(fInfo.Name + ".x", vector3.x);
                    dict.Add(fInfo.Name + ".y", vector3.y);
                    dict.Add(fInfo.Name + ".z", vector3.z);
                }
                else if (value is Vector4)
                {
                    Vector4 vector4 = (Vector4) value;
                    dict.Add(fInfo.Name + ".x", vector4.x);
                    dict.Add(fInfo.Name + ".y", vector4.y);
                    dict.Add(fInfo.Name + ".z", vector4.z);
                    dict.Add(fInfo.Name + ".w", vector4.w);
                }
                else if (value is Bounds)
                {
                    Bounds bounds = (Bounds) value;
                    dict.Add(fInfo.Name + ".center.x", bounds.center.x);
                    dict.Add(fInfo.Name + ".center.y", bounds.center.y);
                    dict.Add(fInfo.Name + ".center.z", bounds.center.z);
                    dict.Add(fInfo.Name + ".size.x", bounds.size.x);
                    dict.Add(fInfo.Name + ".size.y", bounds.size.y);
                    dict.Add(fInfo.Name + ".size.z", bounds.size.z);
                }
                else if (value is Rect)
                {
                    Rect rect = (Rect) value;
                    dict.Add(fInfo.Name + ".left", rect.xMin);
                    dict.Add(fInfo.Name + ".top", rect.yMin);
                    dict.Add(fInfo.Name + ".width", rect.width);
                    dict.Add(fInfo.Name + ".height", rect.height);
                }
                // Exclude Unity objects
                else if (!(value is UnityEngine.Object))
                {
                    dict.Add(fInfo.Name, fInfo.GetValue(instance));
                }
            }
        }
    }

    /// <summary>
    /// Writes values from dict back into the instance's public and [SerializeField] private fields.
    /// As in CreateFields, the branch is chosen by the field's current value, so the instance must
    /// already hold a value of the same kind that was saved. Every key a field needs must be in
    /// dict, otherwise the indexer throws KeyNotFoundException and only the fields before it have
    /// been updated. Keys with no matching field, such as the version header, are ignored.
    /// </summary>
    private static void DeserializeFields(object instance, Dictionary<string, object> dict)
    {
        // Loop through public fields
        FieldInfo[] fields = instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (FieldInfo fInfo in fields)
        {
            // Types which must be converted to fields
            object value = fInfo.GetValue(instance);
            // Composite values are rebuilt from their dotted keys. Convert.ToSingle accepts
            // whichever number type the JSON parser produced for each component.
            if (value is Vector2)
            {
                Vector2 vector2 = Vector2.zero;
                vector2.x = Convert.ToSingle(dict[fInfo.Name + ".x"]);
                vector2.y = Convert.ToSingle(dict[fInfo.Name + ".y"]);
                fInfo.SetValue(instance, vector2);
            }
            else if (value is Vector3)
            {
                Vector3 vector3 = Vector3.zero;
                vector3.x = Convert.ToSingle(dict[fInfo.Name + ".x"]);
                vector3.y = Convert.ToSingle(dict[fInfo.Name + ".y"]);
                vector3.z = Convert.ToSingle(dict[fInfo.Name + ".z"]);
                fInfo.SetValue(instance, vector3);
            }
            else if (value is Vector4)
            {
                Vector4 vector4 = Vector4.zero;
                vector4.x = Convert.ToSingle(dict[fInfo.Name + ".x"]);
                vector4.y = Convert.ToSingle(dict[fInfo.Name + ".y"]);
                vector4.z = Convert.ToSingle(dict[fInfo.Name + ".z"]);
                vector4.w = Convert.ToSingle(dict[fInfo.Name + ".w"]);
                fInfo.SetValue(instance, vector4);
            }
            else if (value is Bounds)
            {
                Vector3 center = Vector3.zero;
                center.x = Convert.ToSingle(dict[fInfo.Name + ".center.x"]);
                center.y = Convert.ToSingle(dict[fInfo.Name + ".center.y"]);
                center.z = Convert.ToSingle(dict[fInfo.Name + ".center.z"]);
                Vector3 size = Vector3.zero;
                size.x = Convert.ToSingle(dict[fInfo.Name + ".size.x"]);
                size.y = Convert.ToSingle(dict[fInfo.Name + ".size.y"]);
                size.z = Convert.ToSingle(dict[fInfo.Name + ".size.z"]);

                // Building from center and size reverses the six entries written by CreateFields.
                Bounds bounds = new Bounds(center, size);
                fInfo.SetValue(instance, bounds);
            }
            else if (value is Rect)
            {
                float left = Convert.ToSingle(dict[fInfo.Name + ".left"]);
                float top = Convert.ToSingle(dict[fInfo.Name + ".top"]);
                float width = Convert.ToSingle(dict[fInfo.Name + ".width"]);
                float height = Convert.ToSingle(dict[fInfo.Name + ".height"]);
                Rect rect = new Rect(left, top, width, height);
                fInfo.SetValue(instance, rect);
            }
            else if (value is Enum)
            {
                // Enums require a different set method
                string enumString = (string)dict[fInfo.Name];
                // Enum.Parse uses the enum type of the current value. The stored entry must be a
                // string naming one of its members, or the cast or the parse throws.
                fInfo.SetValue(instance, Enum.Parse(value.GetType(), enumString));
            }
            else if (!(value is UnityEngine.Object))
            {
                // Plain values go through Convert.ChangeType to the declared field type, because
                // the number type produced by the JSON parser need not match it; for example, a
                // whole number may be read back into a float field. Unity objects are skipped,
                // matching CreateFields, so their current references stay as they are.
                fInfo.SetValue(instance, Convert.ChangeType(dict[fInfo.Name], fInfo.FieldType));
            }
        }

        // Loop through private fields with [SerializeField] attribute
        fields = instance.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
        // Private [SerializeField] fields follow the same lookup rules. These branches must stay
        // identical to the public loop above and to the matching loop in CreateFields.
        foreach (FieldInfo fInfo in fields)
        {
            Attribute attribute = Attribute.GetCustomAttribute(fInfo, typeof (SerializeField));
            if (attribute != null)
            {
                // Types which must be converted to fields
                object value = fInfo.GetValue(instance);
                if (value is Vector2)
                {
                    Vector2 vector2 = Vector2.zero;
                    vector2.x = Convert.ToSingle(dict[fInfo.Name + ".x"]);
                    vector2.y = Convert.ToSingle(dict[fInfo.Name + ".y"]);
                    fInfo.SetValue(instance, vector2);
                }
                else if (value is Vector3)
                {
                    Vector3 vector3 = Vector3.zero;
                    vector3.x = Convert.ToSingle(dict[fInfo.Name + ".x"]);
                    vector3.y = Convert.ToSingle(dict[fInfo.Name + ".y"]);
                    vector3.z = Convert.ToSingle(dict[fInfo.Name + ".z"]);
                    fInfo.SetValue(instance, vector3);
                }
                else if (value is Vector4)
                {
                    Vector4 vector4 = Vector4.zero;
                    vector4.x = Convert.ToSingle(dict[fInfo.Name + ".x"]);
                    vector4.y = Convert.ToSingle(dict[fInfo.Name + ".y"]);
                    vector4.z = Convert.ToSingle(dict[fInfo.Name + ".z"]);
                    vector4.w = Convert.ToSingle(dict[fInfo.Name + ".w"]);
                    fInfo.SetValue(instance, vector4);
                }
                else if (value is Bounds)
                {
                    Vector3 center = Vector3.zero;
                    center.x = Convert.ToSingle(dict[fInfo.Name + ".center.x"]);
                    center.y = Convert.ToSingle(dict[fInfo.Name + ".center.y"]);
                    center.z = Convert.ToSingle(dict[fInfo.Name + ".center.z"]);
                    Vector3 size = Vector3.zero;
                    size.x = Convert.ToSingle(dict[fInfo.Name + ".size.x"]);
                    size.y = Convert.ToSingle(dict[fInfo.Name + ".size.y"]);
                    size.z = Convert.ToSingle(dict[fInfo.Name + ".size.z"]);

                    Bounds bounds = new Bounds(center, size);
                    fInfo.SetValue(instance, bounds);
                }
                else if (value is Rect)
                {
                    float left = Convert.ToSingle(dict[fInfo.Name + ".left"]);
                    float top = Convert.ToSingle(dict[fInfo.Name + ".top"]);
                    float width = Convert.ToSingle(dict[fInfo.Name + ".width"]);
                    float height = Convert.ToSingle(dict[fInfo.Name + ".height"]);
                    Rect rect = new Rect(left, top, width, height);
                    fInfo.SetValue(instance, rect);
                }
                else if (value is Enum)
                {
                    // Enums require a different set method
                    string enumString = (string)dict[fInfo.Name];
                    fInfo.SetValue(instance, Enum.Parse(value.GetType(), enumString));
                }
                else if (!(value is UnityEngine.Object))
                {
                    fInfo.SetValue(instance, Convert.ChangeType(dict[fInfo.Name], fInfo.FieldType));
                }
            }
        }
    }

    private static bool CompareVersions(string version)
    {
        string[] fileFormatVersionArray = fileFormatVersion.Split('.');
        string[] versionArray = version.Split('.');

        //Iterate over Major, Minor, and Incremental versions
        for (int i = 0; i < 3; i++)
        {
            if (int.Parse(versionArray[i]) > int.Parse(fileFormatVersionArray[i]))
            {
                return false;
            }
            if (int.Parse(versionArray[i]) < int.Parse(fileFormatVersionArray[i]))
            {
                return true;
            }
        }
        return true;
    }

    /// <summary>
    /// Gives the extension that matches the fileType tag written by the serializer for this runtime
    /// type. Returns null when the object is none of the four types.
    /// </summary>
    public static string GetExtension(FluvioBase obj)
    {
        // The casts are tried in the order Fluid, attractor, emitter, plugin, and the first one
        // that succeeds decides the result.
        var fluid = obj as Fluid;
        if (fluid)
        {
            return "fld";
        }
        var fluidAttractor = obj as FluidAttractor;
        if (fluidAttractor)
        {
            return "afld";
        }
        var fluidEmitter = obj as FluidEmitter;
        if (fluidEmitter)
        {
            return "efld";
        }
        var fluidPlugin = obj as FluidPlugin;
        if (fluidPlugin)
        {
            return "pfld";
        }

        return null;
    }

    /// <summary>
    /// Dispatches on runtime type in the same order as GetExtension. Returns the JSON text, or null
    /// for a type it does not recognize.
    /// </summary>
    public static string Serialize(FluvioBase obj)
    {
        var fluid = obj as Fluid;
        if (fluid)
        {
            return SerializeFluid(fluid);
        }
        var fluidAttractor = obj as FluidAttractor;
        if (fluidAttractor)
        {
            return SerializeAttractor(fluidAttractor);
        }
        var fluidEmitter = obj as FluidEmitter;
        if (fluidEmitter)
        {
            return SerializeEmitter(fluidEmitter);
        }
        var fluidPlugin = obj as FluidPlugin;
        if (fluidPlugin)
        {
            return SerializePlugin(fluidPlugin);
        }

        return null;
    }

    /// <summary>
    /// Uses the same dispatch for loading. An unrecognized type does nothing, and all validation
    /// and error logging happen inside the chosen DeserializeX method.
    /// </summary>
    public static void Deserialize(FluvioBase obj, string json)
    {
        var fluid = obj as Fluid;
        if (fluid)
        {
            DeserializeFluid(fluid, json);
            return;
        }
        var fluidAttractor = obj as FluidAttractor;
        if (fluidAttractor)
        {
            DeserializeAttractor(fluidAttractor, json);
            return;
        }
        var fluidEmitter = obj as FluidEmitter;
        if (fluidEmitter)
        {
            DeserializeEmitter(fluidEmitter, json);
            return;
        }
        var fluidPlugin = obj as FluidPlugin;
        if (fluidPlugin)
        {
            DeserializePlugin(fluidPlugin, json);
            return;
        }
    }

    /// <summary>
    /// Convert a fluid to JSON
    /// </summary>
    /// <param name="fluid">The fluid to convert.</param>
    public static string SerializeFluid(Fluid fluid)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        CreateVersionInfo(dict);
        // This tag must equal the value from GetExtension for a Fluid and the value that
        // DeserializeFluid checks for.
        dict.Add("fileType", "fld");
        CreateFields(fluid, dict);
        return Json.Serialize(dict);
    }

    /// <summary>
    /// Converts a JSON to a fluid
    /// </summary>
    /// <param name="json">The JSON string to convert.</param>
    public static void DeserializeFluid(Fluid fluid, string json)
    {
        // The as-cast gives null when the top level of the JSON is not an object, and the indexing
        // below then throws. A missing fileFormatVersion or fileType key throws
        // KeyNotFoundException.
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
        
        // Check version
        if (!CompareVersions((string) dict["fileFormatVersion"]))
        {
            // The version is checked before the file type. On either failure the error is logged
            // and the fluid is left untouched, because no field has been written yet.
            Debug.LogError("Fluid: Unable to deserialize! Fluid version is newer than current version ("+fileFormatVersion+").");
            return;
        }

        // Check file type
        if ((string) dict["fileType"] != "fld")
        {
            Debug.LogError("Fluid: Unable to deserialize! Wrong file format.");
            return;
        }
        // Set fields
        DeserializeFields(fluid, dict);
    }

    /// <summary>
    /// Convert a fluid attractor to JSON
    /// </summary>
    /// <param name="attractor">The fluid attractor to convert.</param>
    public static string SerializeAttractor(FluidAttractor attractor)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        CreateVersionInfo(dict);
        // The afld tag must match both GetExtension and the check in DeserializeAttractor.
        dict.Add("fileType", "afld");
        CreateFields(attractor, dict);
        return Json.Serialize(dict);
    }

    /// <summary>
    /// Converts a JSON to a fluid attractor
    /// </summary>
    /// <param name="json">The JSON string to convert.</param>
    public static void DeserializeAttractor(FluidAttractor attractor, string json)
    {
        // Applies the same parsing, order of checks and failure behaviour as DeserializeFluid,
        // requiring the afld tag.
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
        
        // Check version
        if (!CompareVersions((string) dict["fileFormatVersion"]))
        {
            Debug.LogError("FluidAttractor: Unable to deserialize! Fluid version is newer than current version ("+fileFormatVersion+").");
            return;
        }

        // Check file type
        if ((string) dict["fileType"] != "afld")
        {
            Debug.LogError("FluidAttractor: Unable to deserialize! Wrong file format.");
            return;
        }
        // Set fields
        DeserializeFields(attractor, dict);
    }

    /// <summary>
    /// Convert a fluid emitter to JSON
    /// </summary>
    /// <param name="emitter">The fluid emitter to convert.</param>
    public static string SerializeEmitter(FluidEmitter emitter)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        CreateVersionInfo(dict);
        // The efld tag must match both GetExtension and the check in DeserializeEmitter.
        dict.Add("fileType", "efld");
        CreateFields(emitter, dict);
        return Json.Serialize(dict);
    }

    /// <summary>
    /// Converts a JSON to a fluid emitter
    /// </summary>
    /// <param name="json">The JSON string to convert.</param>
    public static void DeserializeEmitter(FluidEmitter emitter, string json)
    {
        // Applies the same parsing, order of checks and failure behaviour as DeserializeFluid,
        // requiring the efld tag.
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
        
        // Check version
        if (!CompareVersions((string) dict["fileFormatVersion"]))
        {
            Debug.LogError("FluidEmitter: Unable to deserialize! Fluid version is newer than current version ("+fileFormatVersion+").");
            return;
        }

        // Check file type
        if ((string) dict["fileType"] != "efld")
        {
            Debug.LogError("FluidEmitter: Unable to deserialize! Wrong file format.");
            return;
        }
        // Set fields
        DeserializeFields(emitter, dict);
    }

    /// <summary>
    /// Convert a fluid plugin to JSON
    /// </summary>
    /// <param name="plugin">The fluid plugin to convert.</param>
    public static string SerializePlugin(FluidPlugin plugin)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        CreateVersionInfo(dict);
        // The pfld tag must match both GetExtension and the check in DeserializePlugin.
        dict.Add("fileType", "pfld");
        CreateFields(plugin, dict);
        return Json.Serialize(dict);
    }

    /// <summary>
    /// Converts a JSON to a fluid plugin
    /// </summary>
    /// <param name="json">The JSON string to convert.</param>
    public static void DeserializePlugin(FluidPlugin plugin, string json)
    {
        // Applies the same parsing, order of checks and failure behaviour as DeserializeFluid,
        // requiring the pfld tag.
        Dictionary<string, object> dict = Json.Deserialize(json) as Dictionary<string, object>;
        
        // Check version
        if (!CompareVersions((string) dict["fileFormatVersion"]))
        {
            Debug.LogError("FluidPlugin: Unable to deserialize! Fluid version is newer than current version ("+fileFormatVersion+").");
            return;
        }

        // Check file type
        if ((string) dict["fileType"] != "pfld")
        {
            Debug.LogError("FluidPlugin: Unable to deserialize! Wrong file format.");
            return;
        }
        // Set fields
        DeserializeFields(plugin, dict);
    }
}
}
