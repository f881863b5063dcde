/*
 * Holds the portrait and landscape templates, the working folder and the current template, and
 * maps resource file names into a resources folder under WorkFolder.
 */
using System;

namespace ZenneNix.Model
{
	[Serializable]
	public class SYMETRODataModel
	{
        public DesignTemplate Portrait { get; set; }
        public DesignTemplate Landscape { get; set; }
		public string WorkFolder { get; set; }
        public DesignTemplate Current { get; set; }
		
        public string GetResourceFullPath(string resourceName)
        {
            if (resourceName == null)
            {
                return null;
            }
            var resourcesFolder = System.IO.Path.Combine(WorkFolder, "resources");
            return System.IO.Path.Combine(resourcesFolder, resourceName);
        
        }
        public void AddResource(string resourcePath)
        {
            var name = System.IO.Path.GetFileName(resourcePath);
            var fullPath = GetResourceFullPath(name);
            // The copy overwrites, so a new resource with the same file name replaces the existing
            // one.
            System.IO.File.Copy(resourcePath, fullPath, true);
        }

        public bool IsPortrait()
        {
            // This is a reference comparison, so Current must be the same instance as Portrait; a
            // CloneDeep copy yields separate objects, and a null Current counts as landscape.
            return Current == Portrait;
        }
        public bool IsLandscape()
        {
            return !IsPortrait();
        }
	}
}
