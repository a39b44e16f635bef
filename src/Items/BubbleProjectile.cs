/*
 * Flies a projectile in a straight line and carries off any enemy it touches. The setters must be
 * called before Start runs on the next frame and begins the flight. Each frame it moves by speed
 * times frame time, at a reduced speed once flight time reaches _slowdownStartDistance. After
 * _duration seconds it stops, waits _timeBeforeDisappearing and then destroys itself. A caught
 * enemy is parented to it, so it rides along and is destroyed with it.
 */
using System.Collections;
using Characters;
using UnityEngine;

namespace Items
{
    public class BubbleProjectile : MonoBehaviour
    {
        private Vector3 _direction;
        private float _speed;
        private float _duration;
        private float _slowdownStartDistance;
        private float _slowMultiplier;
        private float _timeBeforeDisappearing;

        private void Start()
        {
            StartCoroutine(FlyCoroutine());
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!other.TryGetComponent(out EnemyBase enemy))
                return;

            enemy.Caught();
            enemy.transform.SetParent(transform);
        }

        private IEnumerator FlyCoroutine()
        {
            float flightTime = 0f;

            while (flightTime < _duration)
            {
                flightTime += Time.deltaTime;
                // Example with _speed 10, _slowMultiplier 0.5 and _slowdownStartDistance 2: a
                // frame at flight time 2 or later moves 5 × 1/60 units instead of 10 × 1/60.
                float speed = flightTime >= _slowdownStartDistance ? _speed * _slowMultiplier : _speed;
                transform.position += _direction * (speed * Time.deltaTime);
                yield return null;
            }

            yield return new WaitForSeconds(_timeBeforeDisappearing);
            Destroy(gameObject);
        }

        public void SetDirection(Vector3 direction)
        {
            _direction = direction;
        }

        public void SetSpeed(float speed)
        {
            _speed = speed;
        }

        public void SetDuration(float duration)
        {
            _duration = duration;
        }

        public void SetSlowdownStartDistance(float slowdownStartDistance)
        {
            _slowdownStartDistance = slowdownStartDistance;
        }

        public void SetSlowMultiplier(float slowMultiplier)
        {
            _slowMultiplier = slowMultiplier;
        }

        public void SetTimeBeforeDisappearing(float timeBeforeDisappearing)
        {
            _timeBeforeDisappearing = timeBeforeDisappearing;
        }
    }
}
