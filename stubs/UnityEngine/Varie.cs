// Stand-in del motore Unity (UnityEngine): Debug, Application, impostazioni, input, tipi di valore.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.WriteLine(format, args);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public enum SystemLanguage
    {
        Chinese, English, French, German, Italian, Spanish, ChineseSimplified, Unknown
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string persistentDataPath
        {
            // Unlike Unity on Linux, this ignores $XDG_CONFIG_HOME and fixes the company and
            // product folders; with HOME unset the path becomes relative.
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? "", ".config", "unity3d", "Evbetro", "Evbetro"); }
        }

        /// <summary>La lingua del sistema, da $LANG</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Only the first two letters of $LANG count, so "pt_BR.UTF-8" or an unset LANG
                // gives Unknown, where Unity asks the operating system.
                string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
                switch (lang.Length >= 2 ? lang.Substring(0, 2) : lang)
                {
                    case "it": return SystemLanguage.Italian;
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "es": return SystemLanguage.Spanish;
                    case "zh": return SystemLanguage.ChineseSimplified;
                    default: return SystemLanguage.Unknown;
                }
            }
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1920x1080 here, whatever the display; in Unity these follow the real window.
        /// </summary>
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
    }

    public static class Input
    {
        /// <summary>
        /// Settable here so code can place the pointer; in Unity it is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    /// <summary>Immagine: l'arte manca, è un segnaposto vuoto</summary>
    public class Sprite : Object
    {
    }
}

namespace UnityEngine.SceneManagement
{
    internal static class Segnaposto
    {
    }
}

namespace UnityEngine.Networking
{
    internal static class Segnaposto
    {
    }
}

namespace UnityEngine.Events
{
    internal static class Segnaposto
    {
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public class PointerEventData
    {
    }
}
