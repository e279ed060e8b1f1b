// Stand-in for FlickrNet: the enums and the callback result type that the app names.
using System;

namespace FlickrNet
{
    public enum ContentType { None = 0, Photo = 1, Screenshot = 2, Other = 3 }
    public enum SafetyLevel { None = 0, Safe = 1, Moderate = 2, Restricted = 3 }
    public enum HiddenFromSearch { None = 0, Visible = 1, Hidden = 2 }

    public class FlickrResult<T>
    {
        public bool HasError { get; set; }
        public Exception Error { get; set; }
        public T Result { get; set; }
    }
}
