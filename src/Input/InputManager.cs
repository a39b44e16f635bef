/*
 * Turns a press-drag-release on the Hold action into a slingshot move for the MagicBubble.
 * Pressing starts HoldCoroutine, which each frame tracks hold time, grows and tints the bubble,
 * aims its visual away from the drag, and rips the bubble once _holdTimeCap is reached. Releasing
 * stops that coroutine, pushes the bubble opposite the drag and shoots a projectile along it. The
 * bubble then shrinks back in ScaleDownCoroutine while ShootingCooldownCoroutine re-enables
 * pressing. _canShoot, _holdDuration and the two pointer positions are shared across these steps,
 * and the bubble's CharacterDeath event turns input off.
 */
using System.Collections;
using Characters;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Input
{
    public class InputManager : MonoBehaviour
    {
        [SerializeField] private float _shootingCooldown = 0.75f;
        [SerializeField] private float _holdTimeCap = 3.5f;
        [SerializeField] private float _basePredictionLength = 0.7f;
        [SerializeField] private float _predictionLengthMultiplier = 2f;
        [SerializeField] private float _scaleUpMultiplier = 0.5f;
        [SerializeField] private float _scaleDownMultiplier = 0.25f;

        private InputAction _holdAction;
        private InputAction _pointerPositionAction;
        
        private LineRenderer _lineRenderer;
        
        /// <summary>
        /// Resting scale: HoldCoroutine grows from its x value and ScaleDownCoroutine shrinks back
        /// to it.
        /// </summary>
        private Vector3 _originalVisualScale;
        private Vector2 _initialPointerPos;
        private Vector2 _endPointerPos;
        private float _holdDuration;
        private MeshRenderer _bubbleMeshRenderer;

        private float _holdTimeAlmostUp;

        private MagicBubble _magicBubble;
        private Transform _magicBubbleVisualTransform;
        
        private Coroutine _holdCoroutine;
        private Coroutine _scaleCoroutine;
        private Coroutine _shootingCooldownCoroutine;

        private bool _canShoot;
        private void Awake()
        {
            // Hold time at which the tint switches to Materials[2], 70% of the cap: 3.5 * 0.7 =
            // 2.45 seconds.
            _holdTimeAlmostUp = _holdTimeCap * 0.7f;
            
            // Initialization
            _lineRenderer = GetComponent<LineRenderer>();
            _lineRenderer.enabled = false;
            
            // Assumes a MagicBubble is already in the scene; every later step goes through it.
            _magicBubble = FindFirstObjectByType<MagicBubble>();
            
            _holdAction = InputSystem.actions.FindAction("Hold");
            _pointerPositionAction = InputSystem.actions.FindAction("MousePosition");
            
            // started marks the press and canceled marks the release; HoldCoroutine times the hold
            // itself, not the action.
            _holdAction.started += OnPlayerStartHoldingClick;
            _holdAction.canceled += OnPlayerStoppedHolding;
            
            // Can shoot
            _canShoot = true;

            // Finds the first MeshRenderer under the bubble's parent; its transform is rotated to
            // aim and its material swapped to show the hold state.
            _bubbleMeshRenderer = _magicBubble.transform.parent.GetComponentInChildren<MeshRenderer>();
            _magicBubbleVisualTransform = _bubbleMeshRenderer.transform;
            
            // Sets original material
            _bubbleMeshRenderer.material = _magicBubble.Materials[3];
            
            // Sets the initial scale
            _originalVisualScale = _bubbleMeshRenderer.transform.localScale;
        }

        private void Start()
        {
            // The event is static, so OnDestroy must unsubscribe: the scene reload on death
            // destroys this instance while the event lives on.
            MagicBubble.CharacterDeath += MagicBubbleOnCharacterDeath;
            EnableInputs();
        }

        private void OnDestroy()
        {
            MagicBubble.CharacterDeath -= MagicBubbleOnCharacterDeath;
            _holdAction.started -= OnPlayerStartHoldingClick;
            _holdAction.canceled -= OnPlayerStoppedHolding;
        }

        private void MagicBubbleOnCharacterDeath()
        {
            DisableInputs();
        }

        private void OnPlayerStartHoldingClick(InputAction.CallbackContext obj)
        {
            // Ignores presses during a hold, the cooldown or the shrink-back.
            if (!_canShoot)
                return;
            
            _bubbleMeshRenderer.material = _magicBubble.Materials[0];
            
            _canShoot = false;
            // Stops any running shrink so it does not fight the growth in HoldCoroutine.
            if (_scaleCoroutine != null)
                StopCoroutine(_scaleCoroutine);
            
            _initialPointerPos = _pointerPositionAction.ReadValue<Vector2>();

            _holdCoroutine = StartCoroutine(HoldCoroutine());
        }

        public void DisableInputs()
        {
            _holdAction.Disable();
        }

        public void EnableInputs()
        {
            _holdAction.Enable();
        }

        private IEnumerator HoldCoroutine()
        {
            _holdDuration = 0f;

            // Runs until OnPlayerStoppedHolding stops it; the loop has no exit of its own.
            while (true)
            {
                _holdDuration += Time.deltaTime;

                if (_holdDuration >= _holdTimeAlmostUp)
                {
                    _bubbleMeshRenderer.material = _magicBubble.Materials[2];
                }
                
                // Feeds the shader the fraction of the cap used, e.g. 1.75 / 3.5 = 0.5.
                _magicBubble.SetMaterialScale(_holdDuration / _holdTimeCap);
                
                Vector2 currentMousePos = _pointerPositionAction.ReadValue<Vector2>();

                // Points from the current pointer back to the press point, so the aim is opposite
                // the drag; screen X/Y become world X/Z on the next line.
                Vector2 dragDirectionVector2 = (_initialPointerPos - currentMousePos).normalized;
                
                Vector3 dragDirection = new Vector3(dragDirectionVector2.x, 0, dragDirectionVector2.y);
                
                // Only the camera's yaw is used, so screen up lines up with the camera's forward
                // direction on the ground plane.
                Quaternion cameraRotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
                
                Vector3 rotatedDragDirection = dragDirection.normalized;
                rotatedDragDirection = cameraRotation * rotatedDragDirection;
                
                // Its length grows with hold time (a 1 second hold gives 1 * 2 + 0.7 = 2.7), but
                // only its direction matters for the rotation below.
                Vector3 prediction = rotatedDragDirection * (_holdDuration * _predictionLengthMultiplier + _basePredictionLength);
                _magicBubbleVisualTransform.rotation = Quaternion.LookRotation(-prediction);
                
                // Linear growth: original x 1, multiplier 0.5 and a 2 second hold give scale 2 on
                // every axis.
                float scaleUpValue = _holdDuration * _scaleUpMultiplier + _originalVisualScale.x;
                _magicBubble.Scale(new Vector3(scaleUpValue, scaleUpValue, scaleUpValue));
                
                // Holding to the cap pops the bubble; the loop keeps calling Rip each frame, and
                // the bubble ignores every call after the first.
                if (_holdTimeCap <= _holdDuration)
                {
                    Debug.Log("Boom! Hai tenuto troppo premuto.");
                    _magicBubble.Rip();
                }
                
                yield return 0;
            }
        }

        private void OnPlayerStoppedHolding(InputAction.CallbackContext obj)
        {
            // A release with no hold running, such as one whose press was rejected, does nothing.
            if (_holdCoroutine == null)
                return;
            
            StopCoroutine(_holdCoroutine);
            _holdCoroutine = null;
            
            // Read before ApplyFlick, which pairs it with _initialPointerPos.
            _endPointerPos = _pointerPositionAction.ReadValue<Vector2>();
            
            _bubbleMeshRenderer.material = _magicBubble.Materials[1];

            // Shrinks from the size reached during the hold; this coroutine copies _holdDuration
            // and does not change it, so ApplyFlick still sees the full hold.
            _scaleCoroutine = StartCoroutine(ScaleDownCoroutine());
            
            ApplyFlick();
            _shootingCooldownCoroutine = StartCoroutine(ShootingCooldownCoroutine());
        }

        private IEnumerator ShootingCooldownCoroutine()
        {
            // Waits the cooldown plus one more frame before allowing the next press.
            yield return new WaitForSeconds(_shootingCooldown);
            yield return null;
            
            _canShoot = true;
        }

        private IEnumerator ScaleDownCoroutine()
        {
            // The step is fixed from the first frame's deltaTime: 0.016 * 0.25 = 0.004 per frame,
            // so shrinking from 2 to 1 takes 250 frames.
            float scaleMagnitude = Time.deltaTime * _scaleDownMultiplier;
            float duration = _holdDuration;
            
            while (_magicBubble.transform.localScale.x > _originalVisualScale.x)
            {
                Vector3 newScale = _magicBubble.transform.localScale - new Vector3(scaleMagnitude, scaleMagnitude, scaleMagnitude);
                _magicBubble.Scale(newScale);
                
                // Lowers the shader fraction in step with the scale.
                duration -= scaleMagnitude;
                
                _magicBubble.SetMaterialScale(duration / _holdTimeCap);
                yield return null;
            }
            
            // Snaps to the exact resting size, since the last step may go below it.
            _magicBubble.Scale(_originalVisualScale);
            _magicBubble.SetMaterialScale(0);
            _bubbleMeshRenderer.material = _magicBubble.Materials[3];
            
            // Sets _canShoot here only when no cooldown coroutine has been stored; otherwise
            // ShootingCooldownCoroutine does it.
            if (_shootingCooldownCoroutine == null)
            {
                _canShoot = true;
            }
        }

        private void ApplyFlick()
        {
            Quaternion cameraRotation = Quaternion.Euler(0, Camera.main.transform.rotation.eulerAngles.y, 0);
            
            // Slingshot example: dragging from (500, 300) to (400, 300) gives (100, 0), normalized
            // to (1, 0). Before camera yaw, the bubble goes toward world +x and the projectile
            // toward -x. A release at the press point gives a zero vector and no push.
            Vector2 dragDirectionVector2 = (_initialPointerPos - _endPointerPos).normalized;
            Vector3 dragDirection = new(dragDirectionVector2.x, 0, dragDirectionVector2.y);
            Vector3 direction = dragDirection.normalized;
            
            direction = cameraRotation * direction; 
            Debug.DrawLine(_magicBubble.transform.position, direction, Color.blue, 5);
            
            Vector3 opposite = -direction;
            Debug.DrawLine(_magicBubble.transform.position, -direction, Color.red, 5);
            
            // The push and the projectile both scale with _holdDuration but go in opposite
            // directions.
            _magicBubble.ApplyForce(new Vector2(direction.x, direction.z), _holdDuration);
            _magicBubble.Shoot(new Vector2(opposite.x, opposite.z), _holdDuration);
        }
    }
}
