/*
 * Icon placement and size; DesignTemplate.Swap reaches these properties by name at runtime.
 */
using System;

namespace ZenneNix.Model
{
	[Serializable]
	public class Icon
	{
        public int position_x { get; set; }
        public int position_y { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string content_mode { get; set; }
	}
}
