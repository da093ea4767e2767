/*
 * The static Play forwards to Emit, which takes renderers from a stack pool, places them, and
 * records a Mote with a random velocity and lifetime for each. Update applies gravity, moves and
 * shrinks each mote, and returns expired ones to the pool. Awake prewarms the pool only when a
 * sprite is set. Take creates a new renderer whenever the pool is empty, so bursts are never
 * capped by poolSize. OnDestroy destroys both active and pooled objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Комья грязи из-под ног при спринте и ударе о землю.
    ///
    /// Собственная простая физика, а не Particle System: комьев мало и они
    /// короткие.
    ///
    /// Пул, а не Instantiate на каждый ком: спринт сыплет ими часто,
    /// и мусор от таких объектов был бы заметен.
    /// </summary>
    public class DirtBurst : MonoBehaviour
    {
        public static DirtBurst Instance { get; private set; }

        [Header("Настройки")]
        public Sprite sprite;
        public float gravity = -14f;
        public float lifetime = 0.75f;

        [Tooltip("Сколько квадов держим готовыми. Больше — только докупаем при всплеске.")]
        public int poolSize = 64;

        /// <summary>
        /// The size field holds the starting scale; Update multiplies it down as lifetime runs out.
        /// </summary>
        private class Mote
        {
            public Transform transform;
            public Vector3 velocity;
            public float remaining;
            public float size;
        }

        private readonly List<Mote> _motes = new List<Mote>();
        /// <summary>
        /// This holds only inactive renderers; active ones are reachable only through _motes.
        /// </summary>
        private readonly Stack<SpriteRenderer> _pool = new Stack<SpriteRenderer>();
        private readonly System.Random _rng = new System.Random();

        private Transform _poolRoot;

        private void Awake()
        {
            Instance = this;
            WarmPool();
        }

        private void OnDestroy()
        {
            for (int i = 0; i < _motes.Count; i++)
            {
                if (_motes[i].transform != null) Destroy(_motes[i].transform.gameObject);
            }
            _motes.Clear();

            while (_pool.Count > 0)
            {
                SpriteRenderer r = _pool.Pop();
                if (r != null) Destroy(r.gameObject);
            }
            if (Instance == this) Instance = null;
        }

        private void WarmPool()
        {
            // With no sprite, the pool stays empty and _poolRoot stays null, so CreateRenderer
            // then parents new renderers to nothing until Emit reparents them.
            if (sprite == null) return; // спрайта нет — пул не прогреваем

            if (_poolRoot == null)
            {
                GameObject root = new GameObject("DirtPool");
                root.transform.SetParent(transform, false);
                _poolRoot = root.transform;
            }

            for (int i = 0; i < poolSize; i++)
            {
                SpriteRenderer r = CreateRenderer();
                r.gameObject.SetActive(false);
                _pool.Push(r);
            }
        }

        private SpriteRenderer CreateRenderer()
        {
            GameObject go = new GameObject("Dirt");
            go.transform.SetParent(_poolRoot, false);
            SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingOrder = 8;
            return sr;
        }

        private SpriteRenderer Take()
        {
            // This skips entries that were destroyed while waiting in the pool.
            while (_pool.Count > 0)
            {
                SpriteRenderer r = _pool.Pop();
                if (r != null) return r;
            }
            return CreateRenderer();
        }

        /// <param name="power">Скейлит разлёт и высоту: спринт — 1, удар — выше.</param>
        public static void Play(Vector3 position, int count, Color color, float power = 1f)
        {
            DirtBurst db = Instance;
            if (db == null) return;
            db.Emit(position, count, color, power);
        }

        private void Emit(Vector3 position, int count, Color color, float power)
        {
            for (int i = 0; i < count; i++)
            {
                SpriteRenderer r = Take();
                if (r == null) continue;

                GameObject go = r.gameObject;
                go.SetActive(true);
                // Passing true keeps the world position while moving the renderer out from under
                // the pool root.
                go.transform.SetParent(transform, true);
                // The spawn point is within ±0.2 m horizontally and 5 cm above the given position.
                go.transform.position = position + new Vector3(
                    (float)(_rng.NextDouble() * 0.4 - 0.2), 0.05f,
                    (float)(_rng.NextDouble() * 0.4 - 0.2));

                r.color = color;
                // Разные размеры. При одном размере комья выглядят как конфети.
                float size = (float)(_rng.NextDouble() * 0.06 + 0.04);
                go.transform.localScale = Vector3.one * size;

                // Horizontal speed is ±1.2 and upward speed is 1.4 to 4.0, both times power.
                // Lifetime is 0.7 to 1.3 times lifetime, which is 0.525 to 0.975 s at 0.75.
                Mote m = new Mote
                {
                    transform = go.transform,
                    velocity = new Vector3(
                        (float)(_rng.NextDouble() * 2.4 - 1.2) * power,
                        (float)(_rng.NextDouble() * 2.6 + 1.4) * power,
                        (float)(_rng.NextDouble() * 2.4 - 1.2) * power),
                    remaining = lifetime * (float)(0.7 + _rng.NextDouble() * 0.6),
                    size = size,
                };
                _motes.Add(m);
            }
        }

        private void Recycle(GameObject go)
        {
            if (go == null) return;
            SpriteRenderer r = go.GetComponent<SpriteRenderer>();
            go.SetActive(false);
            // A renderer stays under this object after recycling, not under the pool root.
            if (r != null) _pool.Push(r);
            else Destroy(go);
        }

        private void Update()
        {
            if (_motes.Count == 0) return;
            float dt = Time.deltaTime;
            // Iterating backwards lets RemoveAt run without skipping the next mote.
            for (int i = _motes.Count - 1; i >= 0; i--)
            {
                Mote m = _motes[i];
                // A mote whose object was destroyed elsewhere is dropped from the list, not
                // recycled.
                if (m.transform == null) { _motes.RemoveAt(i); continue; }

                m.remaining -= dt;
                // Жизни вышло — или упал ниже земли.
                if (m.remaining <= 0f || m.transform.position.y < -1f)
                {
                    Recycle(m.transform.gameObject);
                    _motes.RemoveAt(i);
                    continue;
                }
                m.velocity.y += gravity * dt;
                // Velocity is updated before position, so gravity affects motion in the same
                // frame.
                m.transform.position += m.velocity * dt;
                // Уменьшается к концу жизни.
                float k = Mathf.Clamp01(m.remaining / lifetime);
                // Remaining can start above lifetime, hence the clamp. Scale goes from full size
                // at k = 1 down to 40%. For example, 0.375 s left of 0.75 gives k = 0.5 and 70%
                // size.
                m.transform.localScale = Vector3.one * m.size * (0.4f + k * 0.6f);
            }
        }
    }
}
