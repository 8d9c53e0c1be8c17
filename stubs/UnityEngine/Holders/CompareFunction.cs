// Stand-in for UnityEngine.Rendering.CompareFunction (headless): the stencil test values, numbered as in Unity (the code passes them to SetInt).
namespace UnityEngine.Rendering {
    public enum CompareFunction {
        Equal = 3,
        NotEqual = 6
    }
}
