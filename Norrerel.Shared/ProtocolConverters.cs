/*
 * Registers one converter per polymorphic base type, so the serializer reads each union through a
 * MessageReader function that picks the subclass from the JSON, and writes it by its runtime type.
 * Create returns them as one array to be added to the serializer options. The WireMessage and
 * ServerMessage readers receive the options; the other readers are wrapped in lambdas that drop
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norrerel.Shared;

/// <summary>The converters for every tagged union root of the protocol.</summary>
internal static class ProtocolConverters
{
    public static IEnumerable<JsonConverter> Create()
    {
        // The static lambdas capture nothing; they only adapt readers that take just the element
        // to the two-argument signature the converter expects.
        return new JsonConverter[]
        {
            new TaggedUnionConverter<WireMessage>(MessageReader.ReadMessage),
            new TaggedUnionConverter<ClientMessage>(static (element, _) => MessageReader.ReadClientMessage(element)),
            new TaggedUnionConverter<ServerMessage>(MessageReader.ReadServerMessage),
            new TaggedUnionConverter<Command>(static (element, _) => MessageReader.ReadCommand(element)),
            new TaggedUnionConverter<Credentials>(static (element, _) => MessageReader.ReadCredentials(element)),
            new TaggedUnionConverter<DepotAction>(static (element, _) => MessageReader.ReadDepotAction(element)),
            new TaggedUnionConverter<GroupAction>(static (element, _) => MessageReader.ReadGroupAction(element)),
            new TaggedUnionConverter<DrillAction>(static (element, _) => MessageReader.ReadDrillAction(element)),
            new TaggedUnionConverter<DeathCause>(static (element, _) => MessageReader.ReadDeathCause(element)),
        };
    }
}

/// <summary>Reads a tagged union through its reader function. A payload the reader rejects reads as null and the handlers drop it; malformed JSON still throws. Write serializes the runtime type.</summary>
internal sealed class TaggedUnionConverter<TBase>(
    Func<JsonElement, JsonSerializerOptions, TBase?> read) : JsonConverter<TBase>
    where TBase : class
{
    public override TBase? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        // The document is disposed when Read returns, so the reader must build its result before
        // then instead of keeping the element.
        try
        {
            return read(document.RootElement, options);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException
            or FormatException or NotSupportedException or KeyNotFoundException)
        {
            // Only these exception types become null; for example, JsonElement.GetProperty on a
            // missing member throws KeyNotFoundException, so that payload reads as null, while any
            // other exception propagates.
            return null;
        }
    }

    public override void Write(Utf8JsonWriter writer, TBase value, JsonSerializerOptions options)
    {
        // Passing value.GetType() writes the subclass's own members; because the default
        // CanConvert matches only TBase itself, a concrete subclass type does not route back into
        // this converter.
        JsonSerializer.Serialize(writer, value, value.GetType(), options);
    }
}
