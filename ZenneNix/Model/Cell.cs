/*
 * Serializable holder for an integer width and height.
 */
using System;

namespace ZenneNix.Model
{
    [Serializable]
    public class Cell
    {
        public int width { get; set; }
        public int height { get; set; }
    }
}
