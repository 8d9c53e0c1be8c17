/*
 * Panel showing info for the current object: an infographics list beside a camera control, with an
 * optional interior view. Awake takes an open-item callback from the shared InfoProvider. When an
 * interior view exists, Awake also arranges for list images to load once that view reports its
 * interface created. WillOpen refreshes the provider, opens the interior or figures item and fills
 * the list; DidClose undoes this. Gestures are split by axis, horizontal to the camera and
 * vertical to the list, and the first axis seen holds until the gesture ends.
 */
using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
    public class InfoViewTV : Panel
    {
        /// <summary>
        /// Callback handed out by InfoProvider.Init in Awake; it is called with an item key when
        /// the panel opens and with null when it closes.
        /// </summary>
        private InfoProvider.OnInfoItemOpenDelegate OnInfoItemOpen;

        InfoProvider infoProvider = InfoProvider.Instance;
        public InfographicsTVList infographicsList;
        public CameraControl cameraControl;
        public InteriorView interiorView;
        public Control content;

        /// <summary>
        /// Axis lock for the current gesture: null until the first non-zero axis is seen, then
        /// false for the camera (horizontal) or true for the list (vertical); cleared in OnBegin
        /// and OnEnd.
        /// </summary>
        bool? Move2List;

        public override bool IsScrollable()
        {
            return true;
        }

        public override void Awake()
        {
            base.Awake();

            infoProvider.Init(out OnInfoItemOpen);
            if(interiorView != null)
            {
                interiorView.SetProvider(infoProvider);
                // With an interior view present, list images load when its interface is built
                // rather than in WillOpen.
                interiorView.InterfaceCreated += () =>
                {
                    infographicsList.LoadImages();
                };
            }
            // Looked up from the scene here, replacing any value assigned in the inspector.
            cameraControl = FindObjectOfType<CameraControl>();
        }

        public override void WillOpen()
        {
            base.WillOpen();

            infoProvider.UpdateData(true);
            // The interior item is opened first when available; otherwise the figures item is
            // opened.
            if (infoProvider.IsInteriorAvailable())
            {
                OnInfoItemOpen("MenuInterior");
            }
            else
            {
                OnInfoItemOpen("MenuFigures");
            }
            infographicsList.UpdateTable(infoProvider.infographicsItemsInfo, infoProvider.Tag);
            infographicsList.ScrollToItem(0, 0);

            // Images load here only when there is no interior; otherwise the InterfaceCreated
            // handler set in Awake loads them.
            if(!infoProvider.IsInteriorAvailable() && infoProvider.HasImagesInInfographics)
                infographicsList.LoadImages();
        }

        public override void DidOpen()
        {
            base.DidOpen();
        }

        public override void DidClose()
        {
            // The open item is cleared and the provider's info object dropped before the list rows
            // and their textures are destroyed and the base close runs.
            OnInfoItemOpen(null);
            infoProvider.RemoveInfoObject();
            infographicsList.UnloadContent();
            base.DidClose();
        }

        public override void OnMove(Vector2 pos, Vector2 deltaPos)
        {
            // Snaps the drag to one axis by the slope |dy|/|dx|: (10,3) gives 0.3 and keeps only
            // x, (10,20) gives 2 and keeps only y, and (10,7) gives 0.7 and drops both. With dx of
            // 0 the delta is left unchanged, so a pure vertical drag reaches the list.
            float xDelta = Mathf.Abs(deltaPos.x);
            float yDelta = Mathf.Abs(deltaPos.y);
            float ratio = 0;
            if(xDelta != 0)
            {
                ratio = yDelta / xDelta;
                if (ratio < 0.5)
                {
                    deltaPos.y = 0;
                }
                else if(ratio > 1)
                {
                    deltaPos.x = 0;
                }
                else
                {
                    deltaPos = Vector2.zero;
                }
            }

            if(deltaPos.x != 0)
            {
                // The first horizontal step of a gesture locks it to the camera, so later vertical
                // steps in the same gesture are ignored.
                if (!Move2List.HasValue)
                    Move2List = false;
                if(!Move2List.Value)
                    cameraControl.OnMove(pos, deltaPos);
            }
            else if(deltaPos.y != 0)
            {
                if (!Move2List.HasValue)
                    Move2List = true;
                if (Move2List.Value)
                    infographicsList.OnMove(pos, deltaPos);
            }
        }

        public override void OnMoveRight(Vector2 pos, Vector2 deltaPos)
        {
            cameraControl.OnMoveRight(pos, deltaPos);
        }
        public override void OnSlide(Vector2 pos, Vector2 deltaPos, float deltaTime)
        {
            // Same axis snapping and gesture lock as OnMove, applied to slide events.
            float xDelta = Mathf.Abs(deltaPos.x);
            float yDelta = Mathf.Abs(deltaPos.y);
            float ratio = 0;

            if (xDelta != 0)
            {
                ratio = yDelta / xDelta;
                if (ratio < 0.5)
                {
                    deltaPos.y = 0;
                }
                else if (ratio > 1)
                {
                    deltaPos.x = 0;
                }
                else
                {
                    deltaPos = Vector2.zero;
                }
            }

            if (deltaPos.x != 0)
            {
                if (!Move2List.HasValue)
                    Move2List = false;

                if (!Move2List.Value)
                {
                    NativeLog.Log("Slide camera, pos = " + pos + ", deltaPos = " + deltaPos + ", deltaTime = " + deltaTime);
                    cameraControl.OnSlide(pos, deltaPos, deltaTime);
                }
            }
            else if (deltaPos.y != 0)
            {
                if (!Move2List.HasValue)
                    Move2List = true;

                if (Move2List.Value)
                {
                    NativeLog.Log("Slide list, pos = " + pos + ", deltaPos = " + deltaPos + ", deltaTime = " + deltaTime);
                    infographicsList.OnSlide(pos, deltaPos, deltaTime);
                }
            }
        }


        public override void OnBegin(Vector2 pos)
        {
            // Both receivers see every gesture begin; clearing the lock lets the first move choose
            // the axis.
            Move2List = null;
            cameraControl.OnBegin(pos);
            infographicsList.OnBegin(pos);
        }
        public override void OnEnd()
        {
            cameraControl.OnEnd();
            // The list receives a zero-distance, zero-time slide before OnEnd, whichever receiver
            // the gesture was locked to.
            infographicsList.OnSlide(Vector2.zero, Vector2.zero, 0);
            infographicsList.OnEnd();
            Move2List = null;
        }
        public override PanelAnchorType PanelAnchorX
        {
            get
            {
                return PanelAnchorType.Custom;
            }
        }

        public override void UpdateAppearanceProgress(float animationState)
        {
            // At animationState 1 the left border is 0 and at 0 it is -DesignSize.x; for example,
            // width 600 at state 0.5 gives -300, sliding the content in from the left.
            content.BorderMin.x = (animationState - 1) * content.DesignSize.x;
        }

        public void DPadPressed(HardwareInputManager.DPad direction)
        {
            // Up and Down scroll the list by one inset page height; other directions do nothing.
            switch (direction)
            {
                case HardwareInputManager.DPad.Up:
                    {
                        infographicsList.ScrollBySpace(-infographicsList.InsetedSize, true);
                        break;
                    }
                case HardwareInputManager.DPad.Down:
                    {
                        infographicsList.ScrollBySpace(infographicsList.InsetedSize, true);
                        break;
                    }
            }
        }
    }
}
