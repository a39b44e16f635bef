/*
 * Drives an enemy that wanders around its spawn point on a NavMesh, then aims at and charges a
 * MagicBubble that enters its trigger. OnTriggerEnter stops roaming and starts
 * PlayerDetectionCoroutine. That coroutine tracks the bubble, turns _currentPlayerPosition into a
 * flat direction and disables the agent, after which Update moves the enemy along that direction
 * by hand. Collisions end the charge: hitting the bubble rips it, hitting a wall freezes the body,
 * and hitting another enemy resumes roaming. _isStopped, _canRoam and _currentPlayerPosition are
 * the state shared between these paths.
 */
using System.Collections;
using Managers;
using UnityEngine;
using UnityEngine.AI;

namespace Characters
{
    public class EnemyBase : MonoBehaviour
    {
        [SerializeField] private float _roamRange = 3f;
        [SerializeField] private float _chargeAimDuration = 1.5f;
        [SerializeField] private float _chargeDelay = 1.5f;
        [SerializeField] private float _chargeSpeed = 15f;
        [SerializeField] private Collider _playerDetectionArea;

        private NavMeshAgent _agent;

        /// <summary>
        /// Spawn point in the XZ plane: X maps to world x and Y to world z, and RandomRoam picks
        /// targets around it.
        /// </summary>
        private Vector2 _homePosition;

        /// <summary>
        /// Holds the bubble's world position while aiming, then a horizontal unit direction during
        /// the charge; zero means Update adds no charge movement.
        /// </summary>
        private Vector3 _currentPlayerPosition;

        private float _baseSpeed;
        private bool _canRoam = true;
        private bool _isStopped;
        private Coroutine _playerDetectedCoroutine;

        private void Awake()
        {
            _agent = GetComponent<NavMeshAgent>();
            _homePosition = new Vector2(transform.position.x, transform.position.z);
            // Forces the detection collider to be a trigger, so bodies entering it raise trigger
            // events instead of being blocked.
            _playerDetectionArea.isTrigger = true;
        }

        private void Start()
        {
            // Cached so RandomRoam can restore the agent's speed each time it picks a new point.
            _baseSpeed = _agent.speed;
            
            RandomRoam();
        }

        private void Update()
        {
            Debug.DrawLine(Vector3.zero, _currentPlayerPosition, Color.red);
            
            // Set while aiming, after hitting the bubble or a wall, and after Caught; in that
            // state the enemy neither roams nor moves.
            if (_isStopped)
                return;
            
            if (_canRoam)
            {
                // Picks a new roam point once the agent is within 1 unit of the current one or its
                // path is stale.
                if (_agent.isPathStale || _agent.remainingDistance <= 1)
                {
                    RandomRoam();
                    return;
                }
            }

            // While roaming, _currentPlayerPosition is zero, so this adds nothing. After the
            // charge setup it is a unit direction: (0.6, 0, 0.8) with _chargeSpeed 15 moves 15
            // units per second.
            transform.position += _currentPlayerPosition * (Time.deltaTime * _chargeSpeed);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out MagicBubble player))
                return;
            
            // Ignores re-entry while already aiming or charging, since _canRoam only becomes true
            // again after hitting another enemy.
            if (!_canRoam)
                return;

            AudioManager.PlaySfx(3);
            _canRoam = false;
            // Setting the destination to the current position halts the agent in place before
            // aiming begins.
            _agent.SetDestination(transform.position);
            // Stored so Caught can stop the aim sequence midway.
            _playerDetectedCoroutine = StartCoroutine(PlayerDetectionCoroutine(player));
        }

        private void OnTriggerExit(Collider other)
        {
            other.TryGetComponent(out MagicBubble player);
        }

        private void OnCollisionEnter(Collision other)
        {
            if (other.transform.TryGetComponent(out MagicBubble magicBubble))
            {
                _isStopped = true;
                magicBubble.Rip();
            }
            else if (other.transform.TryGetComponent(out EnemyBase _))
            {
                // Re-enabled because the charge setup disables the agent, and RandomRoam below
                // needs it active to set a destination.
                _agent.enabled = true;
                // Only an enemy that is not stopped returns to roaming; a stopped one keeps its
                // state but still gets a new destination.
                if (!_isStopped)
                {
                    _canRoam = true;
                    _currentPlayerPosition = Vector3.zero;
                }
                RandomRoam();
            }
            else if (other.transform.CompareTag("Wall"))
            {
                _isStopped = true;
                // Freezing all constraints pins the enemy where it hit the wall.
                GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
            }
        }

        private void RandomRoam()
        {
            _agent.speed = _baseSpeed;
            
            // Example: home (2, 5), _roamRange 3 and a unit-circle sample (0.5, -0.2) give (3.5,
            // 4.4), which becomes world (3.5, current y, 4.4).
            Vector2 destination = _homePosition;
            destination += Random.insideUnitCircle * _roamRange;

            Vector3 nextDestination = new Vector3(destination.x, transform.position.y, destination.y);
            _agent.SetDestination(nextDestination);
        }

        private IEnumerator PlayerDetectionCoroutine(MagicBubble player)
        {
            _isStopped = true;
            
            float chargeTimer = _chargeAimDuration;
            
            // Re-reads the bubble's position every frame for _chargeAimDuration seconds, so the
            // enemy keeps facing it.
            while (chargeTimer > 0)
            {
                chargeTimer -= Time.deltaTime;
                
                _currentPlayerPosition = player.transform.position;
                transform.LookAt(_currentPlayerPosition);
                
                yield return 0;
            }

            // During this wait the target stays locked to the last position seen.
            yield return new WaitForSeconds(_chargeDelay);
            
            _isStopped = false;
            // Converts the locked position into a direction: an enemy at (0, 0, 0) with the bubble
            // last seen at (3, 0, 4) gets (3, 0, 4), normalized to (0.6, 0, 0.8). Zeroing y keeps
            // the charge horizontal.
            _currentPlayerPosition = _currentPlayerPosition - transform.position;
            _currentPlayerPosition = _currentPlayerPosition.normalized;
            _currentPlayerPosition.y = 0;
            // Disabled so the agent does not override the manual movement in Update.
            _agent.enabled = false;
        }

        /// <summary>
        /// Freezes the enemy when called from outside: it cancels any aim sequence, disables
        /// navigation, and makes the body kinematic without gravity so physics no longer moves it.
        /// </summary>
        public void Caught()
        {
            if (_playerDetectedCoroutine != null)
                StopCoroutine(_playerDetectedCoroutine);
            _agent.enabled = false;
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.isKinematic = true;
            rb.useGravity = false;
            _isStopped = true;
        }
    }
}
