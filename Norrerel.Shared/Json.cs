using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Norrerel.Shared;

/// <summary>
/// El JSON del protocolo, escrito y leído como lo hacen <c>JSON.stringify</c> y <c>JSON.parse</c>
/// en el navegador.
/// </summary>
/// <remarks>
/// Diferencias con las opciones de serie del framework que se corrigen aquí:
/// <list type="bullet">
/// <item><description>Los nulos no se escriben, igual que <c>JSON.stringify</c> omite lo que vale
/// <c>undefined</c>; de ahí el <c>WhenWritingNull</c> de este serializador.</description></item>
/// <item><description>No se escapa de más (<c>\u003cb\u003e</c>).</description></item>
/// <item><description>Los números se escriben como los escribe el navegador
/// (lo hace <see cref="JsNumberConverter"/>).</description></item>
/// <item><description>Al leer se aceptan comas de sobra y comentarios.</description></item>
/// </list>
/// </remarks>
public static class Json
{
	/// <summary>
	/// Options are frozen at the end. Any converter or setting must be added before MakeReadOnly,
	/// which throws on later changes.
	/// </summary>
	private static JsonSerializerOptions Create()
	{
		JsonSerializerOptions options = new JsonSerializerOptions
		{
			// Las propiedades se llaman como en el cliente: shipId, race.
			PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
			DictionaryKeyPolicy = null,
			IncludeFields = true,
			DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
			WriteIndented = false,
			// Comas de sobra al final: se aceptan al leer.
			AllowTrailingCommas = true,
			ReadCommentHandling = JsonCommentHandling.Skip,
			// Los nombres del cliente distinguen mayúsculas de minúsculas.
			PropertyNameCaseInsensitive = false
		};
		// Added first: System.Text.Json uses the first converter that accepts a type, so this one
		// handles every double.
		options.Converters.Add(new JsNumberConverter());
		foreach (JsonConverter converter in ProtocolConverters.Create())
		{
			options.Converters.Add(converter);
		}
		// true fills in the default type resolver when none is set, before freezing.
		options.MakeReadOnly(true);
		return options;
	}

	/// <summary>Las opciones con las que se habla el protocolo.</summary>
	public static readonly JsonSerializerOptions Options = Create();

	/// <summary>JSON de texto. El tipo se saca del valor en tiempo de ejecución.</summary>
	public static string Stringify(object? value)
	{
		// There is no runtime type to serialize, so the literal null is returned directly.
		if (value == null)
		{
			return "null";
		}
		// The runtime type is used so subclass fields, such as DepotActionBuyShip.Id, are written,
		// not only those of the declared type.
		return JsonSerializer.Serialize(value, value.GetType(), Options);
	}

	/// <summary>JSON directo a bytes UTF-8.</summary>
	public static byte[] Utf8(object? value)
	{
		if (value == null)
		{
			return System.Text.Encoding.UTF8.GetBytes("null");
		}
		return JsonSerializer.SerializeToUtf8Bytes(value, value.GetType(), Options);
	}

	/// <summary>Del texto al tipo pedido.</summary>
	public static T? Parse<T>(string text)
	{
		// JSON "null" yields default(T).
		return JsonSerializer.Deserialize<T>(text, Options);
	}

	/// <summary>Lo mismo desde un elemento ya leído, que es lo que llega dentro de un mensaje.</summary>
	public static T? Parse<T>(JsonElement element)
	{
		return JsonSerializer.Deserialize<T>(element, Options);
	}
}

/// <summary>
/// El número como lo leen <c>JSON.parse</c> y lo escribe <c>JSON.stringify</c>: <c>null</c> se lee
/// como NaN, NaN y los infinitos se escriben como <c>null</c>, los enteros seguros sin decimales y
/// el resto en la forma más corta que conserva el valor.
/// </summary>
internal sealed class JsNumberConverter : JsonConverter<double>
{
	public override double Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		// <c>null</c> donde iba un número se lee como NaN.
		if (reader.TokenType == JsonTokenType.Null)
		{
			return double.NaN;
		}
		return DoubleParse.Read(ref reader);
	}

	public override void Write(Utf8JsonWriter writer, double value, JsonSerializerOptions options)
	{
		if (double.IsNaN(value) || double.IsInfinity(value))
		{
			// <c>JSON.stringify</c> los pasa a <c>null</c>: NaN y ±Infinity no existen en el JSON.
			writer.WriteNullValue();
			return;
		}
		// Also catches -0, which JSON.stringify writes as 0.
		if (value == 0)
		{
			writer.WriteNumberValue(0);
			return;
		}
		// Whole values below 2^53 fit a long exactly: 3.0 → "3". Larger ones, like 1e21, take the
		// round-trip path.
		if (value == System.Math.Floor(value) && System.Math.Abs(value) < 9007199254740992.0)
		{
			writer.WriteNumberValue((long)value);
			return;
		}
		// La forma más corta que conserva el valor en ida y vuelta.
		writer.WriteRawValue(DoubleFormat.RoundTrip(value), true);
	}
}
