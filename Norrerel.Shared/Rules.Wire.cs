using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace Norrerel.Shared;

// The wire as MessageReader reads it: the protocol JSON, with the short names
// of the tag, the hello's version, the command name and the course point.
public static partial class Rules
{
    /// <summary>
    /// Keyed by declaring type, so the tag entry renames the tag of every derived message. Keys are
    /// the names after the shared options' naming.
    /// </summary>
    private static readonly Dictionary<(Type, string), string> WireNames = new()
    {
        [(typeof(WireMessage), "tag")] = "t",
        [(typeof(HelloMessage), "version")] = "v",
        [(typeof(Command), "commandName")] = "c",
        [(typeof(CourseCommand), "targetX")] = "x",
        [(typeof(CourseCommand), "targetZ")] = "z",
    };

    private static readonly JsonSerializerOptions WireOptions = new(Json.Options)
    {
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { ShortNames } },
    };

    private static void ShortNames(JsonTypeInfo info)
    {
        foreach (JsonPropertyInfo property in info.Properties)
        {
            if (property.AttributeProvider is MemberInfo member
                && WireNames.TryGetValue((member.DeclaringType!, property.Name), out string name))
            {
                property.Name = name;
            }
        }
    }

    /// <summary>A protocol message as the text frame that carries it.</summary>
    public static string Encode(WireMessage message)
    {
        // Serializing by the runtime type writes the derived message's own fields, not only
        // WireMessage's.
        return JsonSerializer.Serialize(message, message.GetType(), WireOptions);
    }

    /// <summary>A text frame as the message it carries, or null for one that is not a message.</summary>
    public static object Decode(string text)
    {
        try
        {
            return Json.Parse<WireMessage>(text);
        }
        catch (JsonException)
        {
            // Only a JSON error becomes null; anything else thrown while parsing still propagates.
            return null;
        }
    }

    /// <summary>A registration's details: an object of five strings.</summary>
    public static bool IsAccountDetails(JsonElement value)
    {
        if (value.ValueKind != JsonValueKind.Object) return false;
        // Extra keys are allowed and empty strings pass; only presence and string kind are
        // checked.
        foreach (string key in new[] { "firstName", "lastName", "birthDate", "email", "phone" })
        {
            if (!value.TryGetProperty(key, out JsonElement field) || field.ValueKind != JsonValueKind.String) return false;
        }
        return true;
    }

    /// <summary>A group action of a known kind with the fields that kind needs.</summary>
    public static bool IsGroupAction(JsonElement value)
    {
        if (value.ValueKind != JsonValueKind.Object
            || !value.TryGetProperty("do", out JsonElement act) || act.ValueKind != JsonValueKind.String) return false;
        // Only finite doubles pass, so id, x and z are always usable numbers; id need not be
        // whole.
        bool Number(string key) => value.TryGetProperty(key, out JsonElement n)
            && n.ValueKind == JsonValueKind.Number && n.TryGetDouble(out double d) && double.IsFinite(d);
        // An unknown "do" fails. The last four kinds need no other field, and extra fields are
        // ignored for every kind.
        return act.GetString() switch
        {
            "invite" => value.TryGetProperty("name", out JsonElement name) && name.ValueKind == JsonValueKind.String,
            "kick" => Number("id"),
            "ping" => Number("x") && Number("z"),
            "accept" or "decline" or "leave" or "disband" => true,
            _ => false,
        };
    }
}
