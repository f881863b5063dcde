/*
 * Plain data classes that Json.NET fills from the server's JSON replies, matching each property to
 * the JSON key of the same lowercase, underscore-separated name. Syncpoint is the element type of
 * the array read from body.syncpoints, and Content is read from body.content by the content
 * request in RestApi. Properties declared nullable accept a JSON null. A null value for a
 * non-nullable number or bool makes the conversion throw.
 */
namespace SYNCNELClientCore {
    #region content rest api json parser

    /// <summary>
    /// Mirrors a whole syncpoint-list reply: success flag, code, message and a body holding the
    /// array. RestApi reads only the array node directly.
    /// </summary>
    public class SyncpointApiRoot {
        public bool success { get; set; }
        public int code { get; set; }
        public string message { get; set; }
        public SyncpointApiBody body { get; set; }
    }

    public class SyncpointApiBody {
        public Syncpoint[] syncpoints { get; set; }
    }

    public class Syncpoint {
        public long id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        /// <summary>
        /// A key missing from the JSON leaves its property at the default: null for the nullable
        /// ones, and 0 or false for the others.
        /// </summary>
        public int? order_number { get; set; }
        public long? created { get; set; }
        public long? updated { get; set; }
        public long contents_root_id { get; set; }
        public bool always_send_browse_event { get; set; }
        public bool is_required_online { get; set; }
        public bool is_writable { get; set; }
        public long? refresh_time { get; set; }
        public long storage_used_size { get; set; }
        public long storage_limit_size { get; set; }
        public long storage_available_size { get; set; }
        public long content_folder_count { get; set; }
        public long content_file_count { get; set; }
        public long content_url_count { get; set; }
    }

    public class Design_Template {
        public string hash { get; set; }
        public long? size { get; set; }
        public long? updated { get; set; }
    }

    /// <summary>
    /// code is nullable here, unlike in SyncpointApiRoot, so a content reply carrying "code": null
    /// still converts.
    /// </summary>
    public class ContentApiRoot {
        public bool success { get; set; }
        public int? code { get; set; }
        public string message { get; set; }
        public ContentApiBody body { get; set; }
    }

    public class ContentApiBody {
        public Content content { get; set; }
    }

    public class Content {
        public long id { get; set; }
        public int? version { get; set; }
        public long syncpoint_id { get; set; }
        public string content_type { get; set; }
        public long? parent_id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string content_path { get; set; }
        public string mime_type { get; set; }
        public long? content_length { get; set; }
        public string body_sha1 { get; set; }
        public string body_hash { get; set; }
        public string resource { get; set; }
        public long? expiration_from { get; set; }
        public long? expiration_to { get; set; }
        public bool is_cooperate_app { get; set; }
        public long? body_updated { get; set; }
        public long? preview_created { get; set; }
        /// <summary>
        /// These nested objects stay null when their key is absent or null in the reply.
        /// </summary>
        public Design_Template design_template { get; set; }
        public SharedAnnotation shared_annotation { get; set; }
        public int? order_number { get; set; }
        public string mixed_field { get; set; }
        public long? created { get; set; }
        public long? updated { get; set; }
        public object[] tags { get; set; }
        /// <summary>
        /// Content nests itself through children, so a folder reply becomes a tree as deep as the
        /// JSON. A missing or null children key leaves the array null rather than empty.
        /// </summary>
        public Content[] children { get; set; }
    }

    public class SharedAnnotation {
        public long content_id { get; set; }
        public string sha1 { get; set; }
        public string mime_type { get; set; }
        public long? size { get; set; }
        public long? updated { get; set; }
    }

    #endregion content rest api json parser
}
