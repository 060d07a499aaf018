// Stand-in for the Unity engine (UnityEngine): AndroidJavaClass/AndroidJavaObject. The app's Java activity is not
// rebuilt; this stand-in activity answers the calls the scripts make, through the queued UnitySendMessage.
using System;
using System.IO;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        // What UnityGetNetType answers with ("kind:name"); tests may set another.
        public static string NetType = "wifi:HoloNet";

        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args)
        {
            switch (methodName)
            {
                case "takePhoto":
                    string file = Path.Combine(Convert.ToString(args[0]), "head.jpg");
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        File.WriteAllBytes(file, Texture2D.BlankJpeg(256, 256));
                        Host.UnitySendMessage("GameApplication", "getPictureURL", file);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    break;
                case "UnityGetNetType":
                    Host.UnitySendMessage("GameApplication", "ResponseNetType", NetType);
                    break;
                default:
                    Debug.Log("Android activity: " + methodName + "(" + string.Join(", ", args) + ")");
                    break;
            }
        }

        public T Call<T>(string methodName, params object[] args)
        {
            // Only getSDCardPath and getPackageName give a value in this stub; any other name
            // gives null, where Unity would call the Java method and return its result.
            object r = methodName == "getSDCardPath" ? Application.persistentDataPath : methodName == "getPackageName" ? "com.example.hologram" : null;
            Debug.Log("Android activity: " + methodName + "() -> " + r);
            return (T)r;
        }

        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }

        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && fieldName == "currentActivity")
                return (T)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
            // Any field but currentActivity gives default(T) in this stub, unlike Unity, which
            // reads the static Java field.
            return default(T);
        }
    }
}
