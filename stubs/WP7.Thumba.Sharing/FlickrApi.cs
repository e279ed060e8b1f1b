// Stand-in for WP7.Thumba.Sharing's Flickr client. Sign-in is a plain stand-in that hands out a new
// token; an upload lands in Flickr/ in the phone's storage as the JPEG plus a text file of its title,
// description, tags and flags. Callbacks come from another thread, as network replies do.
using System;
using System.IO;
using System.Threading.Tasks;
using FlickrNet;
using Microsoft.Phone;

namespace WP7.Thumba.Sharing
{
    public class FlickrApi
    {
        private static readonly FlickrApi _instance = new FlickrApi();

        public static FlickrApi Instance { get { return _instance; } }

        public string AuthToken { get; set; }

        public void SignInAsync(Action<FlickrResult<string>> callback)
        {
            Task.Run(() => callback(new FlickrResult<string> { Result = Guid.NewGuid().ToString("N") }));
        }

        public void UploadPictureAsync(Stream stream, string fileName, string title, string description, string tags,
            bool isPublic, bool isFamily, bool isFriend, ContentType contentType, SafetyLevel safetyLevel,
            HiddenFromSearch hiddenFromSearch, Action<FlickrResult<string>> callback)
        {
            var token = AuthToken;
            var picture = new MemoryStream();
            stream.CopyTo(picture);
            Task.Run(() =>
            {
                var result = new FlickrResult<string>();
                try
                {
                    if (string.IsNullOrEmpty(token)) throw new InvalidOperationException("Not signed in to Flickr.");
                    if (picture.Length == 0) throw new InvalidDataException("The picture is empty.");
                    var folder = Directory.CreateDirectory(Path.Combine(PhoneHost.StorageDirectory, "Flickr")).FullName;
                    var id = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    File.WriteAllBytes(Path.Combine(folder, id + "-" + fileName), picture.ToArray());
                    File.WriteAllLines(Path.Combine(folder, id + ".txt"), new[]
                    {
                        "title: " + title, "description: " + description, "tags: " + tags,
                        "public: " + isPublic, "family: " + isFamily, "friend: " + isFriend,
                        "content type: " + contentType, "safety level: " + safetyLevel, "search: " + hiddenFromSearch
                    });
                    result.Result = id;
                }
                catch (Exception e)
                {
                    result.HasError = true;
                    result.Error = e;
                }
                callback(result);
            });
        }
    }
}
