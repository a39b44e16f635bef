/*
 * Controls the bubble's body: physics impulses, projectile spawning, growth scale and its death.
 * InputManager drives it through ApplyForce, Shoot, Scale and SetMaterialScale, and enemies call
 * Rip on contact. Rip runs the death sequence once, raising the static CharacterDeath event before
 * playing the explosion and reloading the active scene. Velocity decays toward zero every frame,
 * so each impulse fades out on its own.
 */
using System.Collections;
using System.Collections.Generic;
using Items;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Characters
{
    [RequireComponent(typeof(Rigidbody))]
    public class MagicBubble : MonoBehaviour
    {
        public static event System.Action CharacterDeath;
        
        private const float PROJECTILE_SPAWN_OFFSET = 0.5f;
        
        [Header("Stats")]
        [SerializeField] private float _movementSpeed = 3f;
        [SerializeField] private float _stoppingSpeed = 1f;
        [SerializeField] private float _projectileSpeed = 5f;
        [SerializeField] private float _projectileDuration = 3f;
        [SerializeField, Range(0, 1)] private float _projectileSlowStartDistance = 0.7f;
        [SerializeField] private float _projectileSlowMultiplier = 0.5f;
        [SerializeField] private float _projectileTimeBeforeDisappearing = 1;
        /// <summary>
        /// Seconds between the explosion and the scene reload; it is not serialized, so it stays 1.
        /// </summary>
        private float _deathTimer = 1f;
        [SerializeField] private float _walkEffectActivationThreshold = 0.2f;

        private Rigidbody _rb;
        /// <summary>
        /// Visual child that Scale resizes along with the body and that is hidden on death.
        /// </summary>
        [SerializeField, Header("Do not touch")] private Transform _visualTransform;

        [SerializeField, Header("Projectile")] private GameObject _projectilePrefab;
        [SerializeField] private ParticleSystem _walkEffectParticles;
        [SerializeField] private ParticleSystem _explosionParticle;
        
        /// <summary>
        /// InputManager reads indices 0 to 3 (0 while holding, 2 near the hold cap, 1 on release, 3
        /// at rest), so the list needs at least four entries.
        /// </summary>
        public List<Material> Materials = new();
        
        private Material _magicBubbleMaterial;
        private bool _isDead;
        
        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            // Takes the first Renderer under the parent, so the bubble must have a parent;
            // Renderer.material gives that renderer its own material instance.
            _magicBubbleMaterial = transform.parent.GetComponentInChildren<Renderer>().material;
        }

        private void Update()
        {
            // Exponential damping: with _stoppingSpeed 1 at 60 fps, each frame keeps about 98.3%
            // of the velocity, halving it in roughly 0.7 seconds.
            _rb.linearVelocity = Vector3.Lerp(_rb.linearVelocity, Vector3.zero, Time.deltaTime * _stoppingSpeed);
        }

        public void ApplyForce(Vector2 moveDirection, float holdDuration)
        {
            // Longer holds give stronger pushes: _movementSpeed 3 and a 2 second hold give an
            // impulse of 6 along a unit direction.
            float speed = _movementSpeed * holdDuration;
            // Input X/Y map to world X/Z, which keeps the push horizontal.
            Vector3 force3D = new Vector3(moveDirection.x, 0, moveDirection.y) * speed;
            
            _rb.AddForce(force3D, ForceMode.Impulse);
        }

        public void ApplyForce(Vector3 moveDirection, float intensity)
        {
            Vector3 force = moveDirection * intensity;
            // Applies the vector as given, with no hold-based scaling.
            _rb.AddForce(force, ForceMode.Impulse);
        }

        public void Shoot(Vector2 shootDirection, float holdDuration)
        {
            Vector3 shootDir = new Vector3(shootDirection.x, 0, shootDirection.y);
            // Spawns the projectile PROJECTILE_SPAWN_OFFSET units out along the shot direction.
            BubbleProjectile bubbleProjectile = Instantiate(_projectilePrefab, transform.position + shootDir * PROJECTILE_SPAWN_OFFSET, Quaternion.identity).GetComponent<BubbleProjectile>();
            bubbleProjectile.SetDirection(shootDir);
            // A zero-length hold still gives _projectileSpeed; a 1.5 second hold gives 5 * 2.5 =
            // 12.5.
            bubbleProjectile.SetSpeed(_projectileSpeed * (holdDuration + 1));
            bubbleProjectile.SetDuration(_projectileDuration);
            // Passes the product of the fraction and the duration, e.g. 0.7 * 3 = 2.1.
            bubbleProjectile.SetSlowdownStartDistance(_projectileSlowStartDistance * _projectileDuration);
            bubbleProjectile.SetSlowMultiplier(_projectileSlowMultiplier);
            bubbleProjectile.SetTimeBeforeDisappearing(_projectileTimeBeforeDisappearing);
            Managers.AudioManager.PlaySfx(1);
        }

        public void Scale(Vector3 newScale)
        {
            transform.localScale = newScale;
            
            _visualTransform.localScale = newScale;
        }

        public void SetMaterialScale(float value)
        {
            // Re-fetched on each call, so it follows whichever material InputManager last assigned
            // to that renderer.
            _magicBubbleMaterial = transform.parent.GetComponentInChildren<Renderer>().material;
            _magicBubbleMaterial.SetFloat("_Scale", value);
        }

        public void Rip()
        {
            // Guards against repeat calls, such as InputManager calling Rip every frame after the
            // hold cap or several enemies hitting at once.
            if (_isDead)
                return;
            
            _isDead = true;
            StartCoroutine(ReloadCoroutine());
        }

        public IEnumerator ReloadCoroutine()
        {
            // Raised first, so listeners such as InputManager disable input before the delay
            // starts.
            CharacterDeath?.Invoke();
            
            _walkEffectParticles.Stop();
            _visualTransform.gameObject.SetActive(false);
            _explosionParticle.gameObject.SetActive(true);
            // Detached from the bubble so its transform no longer follows the hidden bubble.
            _explosionParticle.transform.SetParent(null);
            
            _explosionParticle.Play();
            Managers.AudioManager.PlaySfx(2);
            yield return new WaitForSeconds(_deathTimer);
            
            // Reloads the current scene by name, which restarts the level.
            FadeManager.LoadSceneWithFade(SceneManager.GetActiveScene().name);
        }
    }
}
