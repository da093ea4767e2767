/*
 * Spawns a seeded cloud of sprite motes once in Awake and animates them on a throttled Update.
 * Build creates a child root holding every mote, plus parallel arrays of each mote's origin, phase
 * and renderer that share one index. Each tick, Update first finds the player through ZoneManager,
 * then moves the root under the player horizontally. It then hides motes beyond activeRadius of
 * the root and bobs the rest around their origins. OnDestroy removes the mote objects that Build
 * made.
 */
using UnityEngine;

namespace Valtanex
{
    /// <summary>
    /// Светящиеся пылинки вокруг игрока: мир живёт, даже когда он стоит.
    ///
    /// Облако пылинок следует за игроком, а каждая пылинка
    /// слегка колышется вокруг своей точки.
    /// </summary>
    public class AmbientMotes : MonoBehaviour
    {
        [Header("Ссылки")]
        public Sprite sprite;

        [Header("Настройки")]
        public int count = 90;
        public float areaRadius = 22f;
        public float height = 6f;
        public float size = 0.06f;
        public Color color = new Color(0.85f, 0.95f, 1f, 0.5f);

        [Header("Движение")]
        public float driftSpeed = 0.25f;
        public float bobAmplitude = 0.6f;
        public float bobSpeed = 0.6f;

        [Tooltip("Сид раскладки. Меняй — и пылинки каждый раз стоят по-другому.")]
        public int seed = 1234;

        [Header("Производительность")]
        [Tooltip("Как часто пересчитывать позиции, секунд. 0.05 = 20 раз в секунду, глазу хватает.")]
        public float updateInterval = 0.05f;

        [Tooltip("Дальше этого расстояния пылинки не двигаются — их всё равно не видно.")]
        public float activeRadius = 26f;

        private Transform[] _motes;
        private Vector3[] _origins;
        private float[] _phases;
        private SpriteRenderer[] _renderers;
        private float _nextUpdate;
        private Transform _player;
        private Transform _cloudRoot;

        private void Awake()
        {
            Build();
        }

        private void OnDestroy()
        {
            if (_motes == null) return;
            for (int i = 0; i < _motes.Length; i++)
            {
                if (_motes[i] != null) Destroy(_motes[i].gameObject);
            }
        }

        /// <summary>
        /// Does nothing when count is zero or negative, which leaves _motes null so that Update and
        /// OnDestroy return early. Every random value comes from one System.Random in a fixed
        /// order, so a given seed always gives the same layout.
        /// </summary>
        private void Build()
        {
            if (count <= 0) return;

            GameObject root = new GameObject("MoteCloud");
            root.transform.SetParent(transform, false);
            _cloudRoot = root.transform;

            _motes = new Transform[count];
            _origins = new Vector3[count];
            _phases = new float[count];
            _renderers = new SpriteRenderer[count];

            System.Random rng = new System.Random(seed);
            for (int i = 0; i < count; i++)
            {
                // Angle and distance are drawn separately, so a uniform distance over
                // 0..areaRadius packs motes more densely near the centre. Height starts 0.4 above
                // the root, which gives 0.4..6.4 with height 6.
                float angle = (float)(rng.NextDouble() * System.Math.PI * 2);
                float dist = (float)(rng.NextDouble() * areaRadius);
                Vector3 origin = new Vector3(
                    (float)System.Math.Cos(angle) * dist,
                    (float)(rng.NextDouble() * height) + 0.4f,
                    (float)System.Math.Sin(angle) * dist);

                GameObject go = new GameObject("Mote_" + i);
                go.transform.SetParent(_cloudRoot, false);
                go.transform.localPosition = origin;
                SpriteRenderer sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = sprite;
                sr.color = color;
                sr.sortingOrder = 5;
                // Scale is size times 0.6..1.4, so size 0.06 gives 0.036..0.084.
                float s = size * (float)(0.6 + rng.NextDouble() * 0.8);
                go.transform.localScale = Vector3.one * s;

                _motes[i] = go.transform;
                _renderers[i] = sr;
                _origins[i] = origin;
                _phases[i] = (float)(rng.NextDouble() * System.Math.PI * 2);
            }
        }

        private void Update()
        {
            if (_motes == null) return;
            // The wait runs on unscaled time, so the schedule keeps going while timeScale is 0.
            // The 0.02 floor caps it at 50 recalculations a second even when updateInterval is 0.
            if (Time.unscaledTime < _nextUpdate) return;

            // Пересчитываем не каждый кадр. Колыхание медленное, разницу в
            // 0.05 с никто не видит, а выигрыш — постоянный.
            _nextUpdate = Time.unscaledTime + Mathf.Max(0.02f, updateInterval);

            // The lookup repeats each tick until ZoneManager exposes a playerRoot, and after that
            // the player is cached.
            if (_player == null)
            {
                ZoneManager zm = ZoneManager.Instance;
                if (zm != null && zm.playerRoot != null) _player = zm.playerRoot;
            }

            // Облако следует за игроком по горизонтали.
            if (_player != null && _cloudRoot != null)
            {
                Vector3 p = _player.position;
                // Y comes from this object rather than the player, so the cloud keeps its own
                // height.
                _cloudRoot.position = new Vector3(p.x, transform.position.y, p.z);
            }

            float time = Time.time;
            float activeSqr = activeRadius * activeRadius;
            for (int i = 0; i < _motes.Length; i++)
            {
                Transform m = _motes[i];
                if (m == null) continue;

                // Дальние прячем и не двигаем.
                if (_cloudRoot != null)
                {
                    // Distance is measured from the cloud root. A hidden mote keeps its last
                    // position until it is back in range.
                    if ((m.position - _cloudRoot.position).sqrMagnitude > activeSqr)
                    {
                        if (_renderers[i] != null && _renderers[i].enabled)
                            _renderers[i].enabled = false;
                        continue;
                    }
                }
                if (_renderers[i] != null && !_renderers[i].enabled)
                    _renderers[i].enabled = true;

                // Offsets use scaled Time.time, so the bob freezes when timeScale is 0 even though
                // ticks continue. With bobAmplitude 0.6 the sway is ±0.6 on x and z and ±0.3 on y.
                float p = _phases[i];
                Vector3 offset = new Vector3(
                    Mathf.Sin(time * driftSpeed + p) * bobAmplitude,
                    Mathf.Sin(time * bobSpeed + p * 2f) * bobAmplitude * 0.5f,
                    Mathf.Cos(time * driftSpeed * 0.8f + p) * bobAmplitude);
                m.localPosition = _origins[i] + offset;
            }
        }
    }
}
