/*
 * Wraps one SYMETRODataModel reference, exposed as Model.
 */
using Newtonsoft.Json;

namespace ZenneNix.Model
{
	public class UndoItem
	{
		public SYMETRODataModel Model { get; set; }
	}
}
