/*
 * Two classes marked Serializable, each pairing an image string with integer x and y positions;
 * CustomAction also carries a content string.
 */
using System;

namespace ZenneNix.Model
{
    [Serializable]
    public class Action
    {
        public string image { get; set; }
        public int position_x { get; set; }
        public int position_y { get; set; }
    }

    [Serializable]
    public class CustomAction
    {
        public string content { get; set; }
        public string image { get; set; }
        public int position_x { get; set; }
        public int position_y { get; set; }
    }
}
