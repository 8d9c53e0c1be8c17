// Stand-in for UnityEngine (headless): the frame loop the host player runs; called by the start.
//   EngineLoop.FrameStep = 1f / 30f;   fixed game-time step of one frame (settable)
//   EngineLoop.Frame();                one frame (order below)
//   EngineLoop.Pause(true/false);      sends OnApplicationPause(bool)
//   EngineLoop.Quit();                 sends OnApplicationQuit
//   EngineLoop.GetRootGameObjects();   scene roots in creation order (for printing the screen)
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public static class EngineLoop {
        public static float FrameStep = 1f / 30f;

        static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Object> toDestroy = new List<Object>();

        // Time; Start for behaviours not started yet; Update; coroutines (null, WaitForSeconds, nested);
        // LateUpdate; deferred Destroy; per enabled camera OnPreCull, OnWillRenderObject (on objects with an
        // enabled Renderer, Camera.current set) and OnPostRender; OnGUI; WaitForEndOfFrame coroutines;
        // deferred Destroy; input of this frame becomes the previous frame's.
        public static void Frame() {
            // Game time advances by the fixed FrameStep each frame, not by elapsed real time as in
            // Unity, and this loop sends no FixedUpdate.
            Time.Advance(FrameStep);
            Component[] all = SceneGraph.components.ToArray();
            foreach (Component c in all) {
                RunStart(c);
            }
            foreach (Component c in all) {
                Behaviour b = c as Behaviour;
                if (b != null && b.started && Live(b)) {
                    SceneGraph.Send(b, "Update");
                }
            }
            foreach (Coroutine co in coroutines.ToArray()) {
                if (!co.done && !co.endOfFrame && co.lastStepFrame < Time.frameCount && (co.waitFor == null || co.waitFor.done) && Time.time >= co.resumeTime) {
                    co.waitFor = null;
                    Step(co);
                }
            }
            SendToLive(SceneGraph.components.ToArray(), "LateUpdate");
            DestroyQueued();
            Render();
            GUI.BeginFrame();
            SendToLive(SceneGraph.components.ToArray(), "OnGUI");
            foreach (Coroutine co in coroutines.ToArray()) {
                if (!co.done && co.endOfFrame) {
                    co.endOfFrame = false;
                    Step(co);
                }
            }
            coroutines.RemoveAll(x => x.done);
            DestroyQueued();
            Input.EndFrame();
        }

        public static void Pause(bool paused) {
            foreach (Component c in SceneGraph.components.ToArray()) {
                if (c is MonoBehaviour && !c.destroyed && c.awoken && c.owner.activeInHierarchy) {
                    SceneGraph.Send(c, "OnApplicationPause", paused);
                }
            }
        }

        public static void Quit() {
            SendToLive(SceneGraph.components.ToArray(), "OnApplicationQuit");
        }

        public static GameObject[] GetRootGameObjects() {
            return SceneGraph.objects.FindAll(g => g.transformComponent.parentTransform == null).ToArray();
        }

        static bool Live(Behaviour b) {
            return !b.destroyed && b.enabledField && b.owner.activeInHierarchy;
        }

        static void RunStart(Component c) {
            Behaviour b = c as Behaviour;
            if (b != null && !b.started && b.awoken && Live(b)) {
                b.started = true;
                SceneGraph.Send(b, "Start");
            }
        }

        static void SendToLive(Component[] list, string message) {
            foreach (Component c in list) {
                Behaviour b = c as Behaviour;
                if (b != null && b.started && Live(b)) {
                    SceneGraph.Send(b, message);
                }
            }
        }

        static void Render() {
            foreach (Component c in SceneGraph.components.ToArray()) {
                Camera cam = c as Camera;
                if (cam == null || !Live(cam)) {
                    continue;
                }
                Camera.current = cam;
                SendToLive(cam.owner.components.ToArray(), "OnPreCull");
                // Every enabled renderer on an active object gets OnWillRenderObject for each live
                // camera here, with no visibility test, unlike Unity, which calls it only when the
                // object is visible to that camera.
                foreach (Component r in SceneGraph.components.ToArray()) {
                    Renderer renderer = r as Renderer;
                    if (renderer != null && !renderer.destroyed && renderer.enabled && renderer.gameObject.activeInHierarchy) {
                        SendToLive(renderer.owner.components.ToArray(), "OnWillRenderObject");
                    }
                }
                SendToLive(cam.owner.components.ToArray(), "OnPostRender");
                Camera.current = null;
            }
        }

        internal static void QueueDestroy(Object obj) {
            if (!toDestroy.Contains(obj)) {
                toDestroy.Add(obj);
            }
        }

        static void DestroyQueued() {
            while (toDestroy.Count > 0) {
                Object[] list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (Object o in list) {
                    if (!o.destroyed) {
                        o.DestroyNow();
                    }
                }
            }
        }

        // Like the engine: not on an inactive object (logged, returns null); runs at once to the first yield.
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
            if (!owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner) {
            foreach (Coroutine co in coroutines) {
                if (co.owner == (object)owner) {
                    co.done = true;
                }
            }
        }

        // Runs the coroutine to its next yield and notes what it waits for.
        static void Step(Coroutine co) {
            co.lastStepFrame = Time.frameCount;
            while (!co.done) {
                IEnumerator top = co.stack.Peek();
                bool more;
                try {
                    more = top.MoveNext();
                } catch (Exception e) {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (!more) {
                    co.stack.Pop();
                    if (co.stack.Count == 0) {
                        co.done = true;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator) {
                    co.stack.Push((IEnumerator)y);
                    continue;
                }
                if (y is Coroutine) {
                    co.waitFor = (Coroutine)y;
                } else if (y is WaitForSeconds) {
                    co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
                } else if (y is WaitForEndOfFrame) {
                    co.endOfFrame = true;
                }
                return;
            }
        }
    }
}
