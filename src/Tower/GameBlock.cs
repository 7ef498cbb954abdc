/*
 * Signals when a dropped block lands and removes blocks that fall off. AfterDrop fires on the
 * first collision after each enable. The block deactivates itself once it falls below y = −10.
 */
using System;
using UnityEngine;

namespace Tower
{
    public class GameBlock : MonoBehaviour
    {
        public event Action AfterDrop;

        private const float MinY = -10f;

        private Rigidbody _rigidbody;
        private bool _dropped;

        void Awake()
        {
            _rigidbody = GetComponent<Rigidbody>();
        }

        void OnEnable()
        {
            // Pooled reuse calls OnEnable again, so resetting the flag and the kinematic state
            // here makes each spawn report its own first landing.
            _dropped = false;
            if (_rigidbody != null)
            {
                _rigidbody.isKinematic = false;
            }
        }

        void Update()
        {
            if (transform.position.y < MinY)
            {
                gameObject.SetActive(false);
            }
        }

        void OnCollisionEnter(Collision other)
        {
            if (!_dropped)
            {
                _dropped = true;
                if (AfterDrop != null)
                {
                    AfterDrop();
                }
            }
        }
    }
}
