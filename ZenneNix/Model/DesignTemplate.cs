/*
 * Holds one screen design: a version, a layout, and named actions and contents. Deserialize fills
 * it from a parsed JSON object, and Swap exchanges horizontal and vertical measures in place.
 * Serialize writes the public properties as indented "key: value" lines, with nested objects as
 * headed blocks.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ZenneNix.Model
{
	[Serializable]
	public class DesignTemplate
	{

		private const int INDENT_WIDTH = 2;

		public int version { get; set; }
		public Layout layout { get; set; }

		public Dictionary<string, Action> actions { get; set; }

		public Dictionary<string, CustomAction> contents { get; set; }

		public DesignTemplate()
		{
			this.actions = new Dictionary<string, Action>();
			this.contents = new Dictionary<string, CustomAction>();
		}

		/// <summary>
		/// Entries go into the dictionaries created by the constructor, and Dictionary.Add throws
		/// on a repeated key, so a second call on the same instance with the same names fails.
		/// </summary>
		public void Deserialize(JObject obj)
		{
			version = (int)obj["version"];
			layout = JsonConvert.DeserializeObject<Layout>(obj["layout"].ToString());
			if(obj["actions"] != null)
			{
				foreach (JToken item in obj["actions"])
				{
					var property = (JProperty)item;
					var action = JsonConvert.DeserializeObject<Action>(property.Value.ToString());
					actions.Add(property.Name, action);
				}
			}
			if(obj["contents"] != null)
			{
				foreach (JToken item in obj["contents"])
				{
					var property = (JProperty)item;
					var content = JsonConvert.DeserializeObject<CustomAction>(property.Value.ToString());
					contents.Add(property.Name, content);
				}
			}

		}
		/// <summary>
		/// Running Swap twice restores the original values; cell only has its size swapped, not its
		/// position.
		/// </summary>
		public void Swap()
		{
			SwapWH(layout.cell);
			SwapWH(layout.icon);
			SwapXY(layout.icon);
			SwapWH(layout.name);
			SwapXY(layout.name);

			foreach (var item in actions)
			{
				SwapXY(item.Value);
			}

			foreach (var item in contents)
			{
				SwapXY(item.Value);
			}
		}

		/// <summary>
		/// dynamic binds at runtime, so any object passed here must have position_x and position_y
		/// properties or the call throws.
		/// </summary>
		public void SwapXY(dynamic obj)
		{
			var tmp = obj.position_x;
			obj.position_x = obj.position_y;
			obj.position_y = tmp;
		}

		public void SwapWH(dynamic obj)
		{
			var tmp = obj.height;
			obj.height = obj.width;
			obj.width = tmp;
		}
		public string Serialize()
		{
			StringBuilder builder = new StringBuilder();

			foreach (var prop in JObject.FromObject(this).Properties())
			{
				// オブジェクトで要素数0の場合はスキップ
				if (prop.Value.Type == JTokenType.Object && prop.Value.Count() == 0)
				{
					continue;
				}
				if (prop.Value.Type == JTokenType.Object)
				{
					builder.AppendLine(prop.Name + ":");
					SerializeSub(prop.Value, 1, builder);
					continue;
				}
				else
				{
					OutputValue(prop, 0, builder);
				}

			}

			return builder.ToString();
		}

		private void OutputValue(JProperty prop, int indent, StringBuilder sb)
		{

			var value = prop.Value;
			switch (prop.Value.Type)
			{
				case JTokenType.String:
					// Quotes are added without escaping, so a value that contains a quote is
					// written as is; e.g. a name of abc becomes name: "abc".
					value = "\"" + value + "\"";
					break;
				case JTokenType.Boolean:
					// Booleans are written as yes or no; numbers and other types keep their JSON
					// text.
					value = (bool)value ? "yes" : "no";
					break;
			}
			sb.AppendLine(GetIndent(indent) + prop.Name + ": " + value);

		}

		private string GetIndent(int indent)
		{
			if (indent == 0)
			{
				return "";
			}
			// PadLeft pads the one-space string to the full width, so indent 2 gives four spaces.
			return " ".PadLeft(indent * INDENT_WIDTH);

		}
		/// <summary>
		/// Unlike the top level, an empty nested object is not skipped and still prints its header
		/// line.
		/// </summary>
		private void SerializeSub(JToken value, int indent, StringBuilder sb)
		{
			foreach (JToken item in value)
			{
				var prop = (JProperty)item;
				// オブジェクトの場合は再帰的に出力
				if (prop.Value.Type == JTokenType.Object)
				{
					sb.AppendLine(GetIndent(indent) + prop.Name + ":");
					SerializeSub(prop.Value, indent + 1, sb);
					continue;
				}
				OutputValue(prop, indent, sb);
			}
		}

		public Action GetSystemAction()
		{
			if (!actions.ContainsKey("system"))
			{
				return null;
			}
			return actions["system"];
		}

	}
}
