/*
 * Runs an intro camera sequence: after a one-second wait, this object glides to ZoomInPosition and
 * then waits for a single click. The click pulls back to ZoomOutPosition, triggers the book's
 * ClickToOpen animation, waits two seconds, moves to ZoomInPosition2 and shows MenuUI. The Click
 * action stays disabled while each move runs, and _clicked lets the second sequence start only
 * once.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Cutscene
{
    public class CutsceneController : MonoBehaviour
    {
        private static readonly int ClickToOpen = Animator.StringToHash("ClickToOpen");

        /// <summary>
        /// Each timer is counted down in place by its coroutine, so it doubles as that move's
        /// length in seconds.
        /// </summary>
        public float ZoomInTimer = 1f;
        public Vector3 ZoomInPosition = new Vector3(11.5f, 7.5f, 0);

        public float ZoomOutTimer = 1f;
        public Vector3 ZoomOutPosition = new Vector3(0, 30f, 0);
        
        public float ZoomInTimer2 = 1f;
        public Vector3 ZoomInPosition2 = new Vector3(11.5f, 7.5f, 0);
        
        public Animator BookAnimator;
        public GameObject MenuUI;

        private InputAction _clickAction;

        private bool _clicked;
        
        private void Awake()
        {
            // Passing true makes FindAction throw if no action named Click exists.
            _clickAction = InputSystem.actions.FindAction("Click", true);
            MenuUI.SetActive(false);
            
            _clickAction.performed += ClickActionOnPerformed;
            
            // Kept off until IntroCoroutine finishes, so a click cannot start the second sequence
            // mid-zoom.
            _clickAction.Disable();
        }

        private void OnDestroy()
        {
            // Unsubscribes because the project-wide action outlives this component.
            _clickAction.performed -= ClickActionOnPerformed;
        }

        private void Start()
        {
            StartCoroutine(IntroCoroutine());
        }

        private void ClickActionOnPerformed(InputAction.CallbackContext obj)
        {
            if (_clicked)
                return;
            
            _clicked = true;
            StartCoroutine(CutsceneCoroutineOfDoom());
            // Clicks after the re-enable at the end of the sequence still reach this handler but
            // stop at the _clicked check.
            _clickAction.Disable();
        }

        private IEnumerator IntroCoroutine()
        {
            yield return new WaitForSeconds(1f);
            Vector3 startTransformPos = transform.position;
            
            while (ZoomInTimer > 0)
            {
                ZoomInTimer -= Time.deltaTime;
                // Vector3.Lerp clamps t to 0..1. With ZoomInTimer 1 the move spans one second;
                // with 2, t stays at 0 for the first second and the move fills the second.
                transform.position = Vector3.Lerp(startTransformPos, ZoomInPosition, 1 - ZoomInTimer);
                yield return 0;
            }
            transform.position = ZoomInPosition;
            
            // Only from this point can a click start the cutscene.
            _clickAction.Enable();
        }

        private IEnumerator CutsceneCoroutineOfDoom()
        {
            Vector3 startTransformPos = transform.position;
            
            while (ZoomOutTimer > 0)
            {
                ZoomOutTimer -= Time.deltaTime;
                transform.position = Vector3.Lerp(startTransformPos, ZoomOutPosition, 1 - ZoomOutTimer);
                yield return 0;
            }
            transform.position = ZoomOutPosition;
            
            // Fires the book-opening animation through the cached hash of its trigger parameter.
            BookAnimator.SetTrigger(ClickToOpen);

            yield return new WaitForSeconds(2f);
            
            // Restarts the interpolation from where the zoom-out ended.
            startTransformPos = transform.position;
            
            while (ZoomInTimer2 > 0)
            {
                ZoomInTimer2 -= Time.deltaTime;
                transform.position = Vector3.Lerp(startTransformPos, ZoomInPosition2, 1 - ZoomInTimer2);
                yield return 0;
            }
            
            transform.position = ZoomInPosition2;
            // Shown only after the final zoom completes.
            MenuUI.SetActive(true);
            _clickAction.Enable();
        }
    }
}
