/*
 * Holds a single shared wrapper around the generated Resources class. GetString looks up a text by
 * key in the chosen culture. ChangeCulture switches that culture and raises PropertyChanged for
 * "Resources", so bindings that read through Current.Resources fetch their texts again.
 */
using System.ComponentModel;
using ZenneNix.Properties;

namespace ZenneNix
{
    /// <summary>
    /// 程序使用的文本资源。
    /// </summary>
    public class ResourceService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// 所有的文本资源。
        /// </summary>
        private readonly Resources _resources = new Resources();

        /// <summary>
        /// Created once when the type is initialised and shared through Current.
        /// </summary>
        private static readonly ResourceService _current = new ResourceService();

        /// <summary>
        /// 当前的文本资源服务。
        /// </summary>
        public static ResourceService Current
        {
            get { return _current; }
        }

        /// <summary>
        /// 所有的文本资源。
        /// </summary>
        public Resources Resources
        {
            get { return _resources; }
        }

        /// <summary>
        /// 从文本资源获取字符串。
        /// </summary>
        /// <param name="key">键。</param>
        /// <returns>返回值。</returns>
        public string GetString(string key)
        {
            // Resources.Culture is used, so lookups follow the last ChangeCulture call.
            return Resources.ResourceManager.GetString(key, Resources.Culture);
        }

        /// <summary>
        /// 修改当前文本资源中使用的区域文化。
        /// </summary>
        /// <param name="name">区域文化的名称。</param>
        public void ChangeCulture(string name)
        {
            // CultureInfo.GetCultureInfo throws for an unknown culture name, and in that case no
            // notification is raised.
            Resources.Culture = System.Globalization.CultureInfo.GetCultureInfo(name);
            OnPropertyChanged("Resources");
        }
    }
}
