/*
 * Keeps the root CanvasScaler's reference resolution in the same portrait or landscape shape as
 * the screen, shows the object list that matches that shape, and, if setDeviceOrientation is set,
 * applies one orientation config while enabled and another when disabled. OnEnable checks once,
 * restarts the detection countdown and applies targetScreenOrientation; OnDisable applies
 * oldScreenOrientation. Once the countdown has run out, Update compares the screen shape with the
 * canvas shape each frame and starts a coroutine that swaps the resolution axes, refreshes the
 * item lists and raises the change event at the end of the frame. The inChangeCanvasOrientation
 * flag is shared by Update and that coroutine, and stops new checks and item refreshes while a
 * swap is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PromotSystem
{
    public class PromotCanvasOrientation : MonoBehaviour
    {
        /// <summary>
        /// Raised by the swap coroutine after the end of the frame in which the resolution changed,
        /// and also at once when it is asked for AutoRotation or Unknown.
        /// </summary>
        [SerializeField]
        UnityEngine.Events.UnityEvent _canvasOrientationChangeEvent = new UnityEngine.Events.UnityEvent();

        public bool showDebugLog;

        public List<GameObject> portraitStateItems = new List<GameObject>();
        public List<GameObject> landscapeStateItems = new List<GameObject>();

        public bool detectCanvasOrientation = true;
        public float detectCanvasOrientationDelay = 1.0F;
        /// <summary>
        /// Seconds left before Update starts checking the canvas shape; OnEnable replaces the
        /// starting value with detectCanvasOrientationDelay.
        /// </summary>
        private float detectCanvasOrientationLeft = 0.5F;

        [Header("Orientation Infos")]
        bool inChangeCanvasOrientation;
        public bool setDeviceOrientation;
        public ScreenOrientationConfig oldScreenOrientation = new ScreenOrientationConfig();
        


        public ScreenOrientationConfig targetScreenOrientation = new ScreenOrientationConfig();

        [SerializeField]
        CanvasScaler _rootCanvasScaler;
        Transform _rootParentItem;



        /// <summary>
        /// The parent search runs only while both cached fields are null, and the first call also
        /// caches the root transform. So if no scaler is found on the first call, later calls
        /// return null without searching again, and a serialized scaler skips the search.
        /// </summary>
        public CanvasScaler rootCanvasScaler
        {
            get
            {
                if (_rootCanvasScaler == null && _rootParentItem == null)
                {
                    _rootCanvasScaler = gameObject.GetComponentInParent<CanvasScaler>();
                }
                if(_rootParentItem == null)
                {
                    _rootParentItem = this.transform.root;
                }
                return _rootCanvasScaler;
            }
        }

        /// <summary>
        /// Reduces any orientation to LandscapeLeft or Portrait; PortraitUpsideDown, AutoRotation
        /// and Unknown all become Portrait. In the editor the window's size decides, so 1920x1080
        /// gives LandscapeLeft and a square window gives Portrait.
        /// </summary>
        public static ScreenOrientation screenOrientation
        {
            get
            {
                ScreenOrientation orientation = Screen.orientation;
                if (Application.isEditor)
                {
                    orientation = Screen.width > Screen.height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                }

                if (orientation == ScreenOrientation.LandscapeLeft ||
                    orientation == ScreenOrientation.LandscapeRight)
                {
                    orientation = ScreenOrientation.LandscapeLeft;
                }
                else
                {
                    orientation = ScreenOrientation.Portrait;
                }
                return orientation;
            }
        }

        /// <summary>
        /// Unlike screenOrientation, this keeps the full Screen.orientation value. On a device it
        /// is replaced only when the physical device reports LandscapeRight or PortraitUpsideDown;
        /// in the editor the width-versus-height rule applies.
        /// </summary>
        public static ScreenOrientation deviceOrientation
        {
            get
            {
                ScreenOrientation orientation = Screen.orientation;

                if (Application.isEditor)
                {
                    orientation = Screen.width > Screen.height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                }
                else 
                if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
                {
                    orientation = ScreenOrientation.LandscapeRight;
                }
                else
                if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
                {
                    orientation = ScreenOrientation.PortraitUpsideDown;
                }
                return orientation;
            }
        }

        /// <summary>
        /// Taken from the shape of the reference resolution: 1080x1920 gives Portrait, and both
        /// 1920x1080 and equal axes give LandscapeLeft.
        /// </summary>
        public ScreenOrientation canvasOrientation
        {
            get
            {
                if (rootCanvasScaler.referenceResolution.x < rootCanvasScaler.referenceResolution.y)
                {
                    return ScreenOrientation.Portrait;
                }
                return ScreenOrientation.LandscapeLeft;
            }
        }

        void TriggerOrientationChangeEvent()
        {
            _canvasOrientationChangeEvent.Invoke();
        }

        void SetScreenStateItems()
        {
            // Without a scaler, the items follow the screen's shape instead of the canvas's shape.
            ScreenOrientation orientation =
                rootCanvasScaler != null ? 
                canvasOrientation : PromotCanvasOrientation.screenOrientation;
            SetScreenStateItems(orientation);
        }

        void SetScreenStateItems (ScreenOrientation state)
        {
            // Any state other than Portrait or LandscapeLeft hides both lists.
            PromotDetailFillItem.SetActive(portraitStateItems, state == ScreenOrientation.Portrait);
            PromotDetailFillItem.SetActive(landscapeStateItems, state == ScreenOrientation.LandscapeLeft);
        }

        void OnEnable()
        {
            // Runs the check before the countdown is reset, so a mismatch found on enable is
            // handled at once instead of after the delay.
            CheckCanvasOrientation();
            detectCanvasOrientationLeft = detectCanvasOrientationDelay;
            inChangeCanvasOrientation = false;

            if (showDebugLog)
            {
                PromotDebug.Log(string.Format(" detect : {0}, delay : {1}", detectCanvasOrientation, detectCanvasOrientationLeft));
            }

            ChangeDeviceToTargetScreenOrientation();
        }

        void OnDisable()
        {
            ChangeDeviceBackToScreenOrientation();
        }

        void Start()
        {
        }

        void Update()
        {
            if (detectCanvasOrientation &&
                !inChangeCanvasOrientation &&
                detectCanvasOrientationLeft <= 0F)
            {
                CheckCanvasOrientation();
            }
            else
            if(showDebugLog)
            {
                PromotDebug.Log(
                    string.Format(" target : {0}, Canvas : {1}, Device : {2}, Delay Left{3}, inchangeing {4}",
                    screenOrientation,
                    rootCanvasScaler != null ? canvasOrientation.ToString() : " null Canvas",
                    deviceOrientation,
                    detectCanvasOrientationLeft,
                    inChangeCanvasOrientation
                    ));
            }

            // The countdown only goes down while it is non-negative, so it stops just below zero
            // and the check then runs every frame until the next OnEnable resets it.
            if(detectCanvasOrientationLeft >= 0F)
            {
                detectCanvasOrientationLeft -= Time.unscaledDeltaTime;
            }

            // The item lists are reapplied every frame except while a swap is running, when the
            // coroutine has already set them.
            if (!inChangeCanvasOrientation)
            {
                if (portraitStateItems.Count > 0 ||
                    landscapeStateItems.Count > 0)
                {
                    SetScreenStateItems();
                }
            }
            
        }
        

        public void CheckCanvasOrientation()
        {
            ScreenOrientation target = screenOrientation;
            // A swap starts only when the shapes differ; while the coroutine runs, Update skips
            // this method, so swaps do not overlap from that path.
            if (target != canvasOrientation)
            {
                SetCanvasToOrientation(target);
            }
            else
            {
                if (showDebugLog)
                {
                    PromotDebug.Log(
                    string.Format("CheckCanvasOrientation target : {0}, Canvas : {1}, Device : {2}, Delay Left{4}, inchangeing {5}, Time: {3} ",
                    target,
                    canvasOrientation,
                    deviceOrientation,
                    Time.unscaledTime,
                    detectCanvasOrientationLeft,
                    inChangeCanvasOrientation));
                    
                }
            }
        }
        public void SetCanvasToOrientation(ScreenOrientation target)
        {
            if (showDebugLog)
            {
                PromotDebug.Log(
                    string.Format(" target : {0}, Canvas : {1}, Device : {2}",
                    target, canvasOrientation, deviceOrientation));
            }

            StartCoroutine(SetCanvasOrientation(target));
            
        }


        IEnumerator SetCanvasOrientation(ScreenOrientation target)
        {
            // screenOrientation never returns these two values, so they can only arrive through a
            // direct call to SetCanvasToOrientation.
            if (target == ScreenOrientation.AutoRotation || 
                target == ScreenOrientation.Unknown)
            {
                TriggerOrientationChangeEvent();
                PromotDebug.Log(
                    string.Format(" Ignore SetCanvasOrientation : {0}", target));
                yield break;
            }

            inChangeCanvasOrientation = true;
            target = ScreenOrientationConfig.ClampScreenOrientationType(target);
            Vector2 size = rootCanvasScaler.referenceResolution;
            // Only the axes are swapped, never scaled: 1080x1920 with target LandscapeLeft becomes
            // 1920x1080, and with target Portrait it stays 1080x1920.
            float min = Mathf.Min(size.x, size.y);
            float max = Mathf.Max(size.x, size.y);
            if (target == ScreenOrientation.LandscapeLeft)
            {
                rootCanvasScaler.referenceResolution = new Vector2(max, min);
            }
            else
            if (target == ScreenOrientation.Portrait)
            {
                rootCanvasScaler.referenceResolution = new Vector2(min, max);
            }

            SetScreenStateItems(target);
            // The event fires after the frame that used the new resolution, and the flag stays set
            // until one more frame has ended, so Update does not recheck or refresh items in
            // between.
            yield return new WaitForEndOfFrame();
            TriggerOrientationChangeEvent();
            yield return new WaitForEndOfFrame();
            inChangeCanvasOrientation = false;
            if (showDebugLog)
            {
                PromotDebug.Log(
                    string.Format(" End SetCanvasOrientation : {0}", target));
            }
        }
        public void ChangeDeviceToTargetScreenOrientation()
        {
            SetDeviceToScreenOrientation(targetScreenOrientation);
        }
        public void ChangeDeviceBackToScreenOrientation()
        {
            SetDeviceToScreenOrientation(oldScreenOrientation);
        }
        void SetDeviceToScreenOrientation(ScreenOrientationConfig target)
        {
            // Does nothing when device control is off, when no scaler is found, or when the
            // config's orientation is Unknown.
            if (!setDeviceOrientation || rootCanvasScaler == null||
                target.orientation == ScreenOrientation.Unknown)
            {
                return;
            }
            ScreenOrientation allowInCanvasOrientation = ScreenOrientationConfig.ClampScreenOrientationType(target.orientation);
            // Screen.orientation is set only when the current shape differs from the target's
            // clamped shape; for example, a LandscapeRight target is not assigned when the screen
            // is already landscape.
            if(screenOrientation != allowInCanvasOrientation)
            {
                Screen.orientation = target.orientation;
            }
            Screen.autorotateToLandscapeLeft = target.autorotateToLandscapeLeft;
            Screen.autorotateToLandscapeRight = target.autorotateToLandscapeRight;
            Screen.autorotateToPortrait = target.autorotateToPortrait;
            Screen.autorotateToPortraitUpsideDown = target.autorotateToPortraitUpsideDown;
            // For AutoRotation, if the current shape is not allowed by the config, a fixed allowed
            // orientation is forced first, and then AutoRotation is set again. For example, if the
            // screen is landscape and the config allows only portrait, Portrait is forced, or
            // PortraitUpsideDown when that is allowed and the device is held upside down.
            if (target.orientation == ScreenOrientation.AutoRotation)
            {
                ScreenOrientation setTarget = screenOrientation;
                if (!target.IsAvailableOrientation(setTarget))
                {
                    if (setTarget == ScreenOrientation.LandscapeLeft)
                    {
                        if (target.autorotateToPortraitUpsideDown &&
                            deviceOrientation == ScreenOrientation.PortraitUpsideDown)
                        {
                            setTarget = ScreenOrientation.PortraitUpsideDown;
                        }
                        else
                        {
                            setTarget = ScreenOrientation.Portrait;
                        }
                    }
                    else
                    {
                        if (target.autorotateToLandscapeRight &&
                            deviceOrientation == ScreenOrientation.LandscapeRight)
                        {
                            setTarget = ScreenOrientation.LandscapeRight;
                        }
                        else
                        {
                            setTarget = ScreenOrientation.LandscapeLeft;
                        }
                    }
                    Screen.orientation = setTarget;
                    Screen.orientation = target.orientation;
                    allowInCanvasOrientation = ScreenOrientationConfig.ClampScreenOrientationType(setTarget);
                }
            }
        }
    }
}
