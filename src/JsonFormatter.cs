using System.Text;

/// <summary>Lays out compact JSON for reading: one member or element a line, indented by nesting.</summary>
public static class JsonFormatter
{
	private const string Indent = "    ";

	/// <summary>
	/// Returns the JSON with line breaks and indentation; the text inside strings (escapes included)
	/// is kept as it is, and whitespace outside strings is replaced. Empty objects and arrays stay
	/// on one line.
	/// </summary>
	public static string PrettyPrint(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return json;
		}

		StringBuilder result = new StringBuilder(json.Length * 2);
		int depth = 0;
		bool inString = false;

		for (int i = 0; i < json.Length; i++)
		{
			char c = json[i];

			if (inString)
			{
				result.Append(c);
				if (c == '\\' && i + 1 < json.Length)
				{
					result.Append(json[++i]);
				}
				else if (c == '"')
				{
					inString = false;
				}
				continue;
			}

			switch (c)
			{
				case '"':
					inString = true;
					result.Append(c);
					break;
				case '{':
				case '[':
					result.Append(c);
					int next = NextNonSpace(json, i + 1);
					if (next < json.Length && (json[next] == '}' || json[next] == ']'))
					{
						result.Append(json[next]);
						i = next;
					}
					else
					{
						depth++;
						NewLine(result, depth);
					}
					break;
				case '}':
				case ']':
					depth--;
					NewLine(result, depth);
					result.Append(c);
					break;
				case ',':
					result.Append(c);
					NewLine(result, depth);
					break;
				case ':':
					result.Append(": ");
					break;
				case ' ':
				case '\t':
				case '\r':
				case '\n':
					break;
				default:
					result.Append(c);
					break;
			}
		}

		return result.ToString();
	}

	private static int NextNonSpace(string json, int start)
	{
		int i = start;
		while (i < json.Length && char.IsWhiteSpace(json[i]))
		{
			i++;
		}
		return i;
	}

	private static void NewLine(StringBuilder result, int depth)
	{
		result.Append('\n');
		for (int d = 0; d < depth; d++)
		{
			result.Append(Indent);
		}
	}
}
