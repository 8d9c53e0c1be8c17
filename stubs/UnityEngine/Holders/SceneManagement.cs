// Stand-in for UnityEngine.SceneManagement (headless): imported by the code but nothing in it is used; one empty type keeps the namespace.
namespace UnityEngine.SceneManagement {
    public static class SceneManager {
    }
}
