// Stand-in for Unity's UnityEngine.Assertions, UnityEngine.Audio and UnityEngine.Serialization namespaces (imported, nothing used).
namespace UnityEngine.Assertions { internal static class AssertionsNamespace { } }
namespace UnityEngine.Audio { internal static class AudioNamespace { } }
namespace UnityEngine.Serialization { internal static class SerializationNamespace { } }
