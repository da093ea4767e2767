/*
 * Keeps a registry of scene graves keyed by graveId and subscribes to each grave's Dug event. It
 * respawns each dug grave after respawnDelay seconds through ResetGrave. Saving reads dug and
 * seal-paid ids from the registry. Loaded ids are buffered and applied only once Start has
 * registered the graves, so a load can arrive before or after Start.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Valtanex
{
	/// <summary>
	/// Реестр могил в сцене + таймер respawn.
	/// </summary>
	public class GraveManager : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy only if it still points at this manager.
		/// </summary>
		public static GraveManager Instance { get; private set; }

		[Header("Ссылки")]
		public List<GraveDigging> graves = new List<GraveDigging>();

		[Header("Настройки")]
		[Tooltip("Через сколько секунд могила снова станет доступной. 0 = не респавнить.")]
		public float respawnDelay = 60f;

		readonly Dictionary<string, GraveDigging> _byId = new Dictionary<string, GraveDigging>();
		readonly List<RespawnTimer> _timers = new List<RespawnTimer>();
		// Откладываем применение, если LoadGame до Start менеджера — Awake/Start порядок не гарантирован.
		readonly List<string> _loadedDug = new List<string>();
		readonly List<string> _loadedSeals = new List<string>();
		/// <summary>
		/// Stays false until Start runs RegisterAll, and ApplyLoadedDug keeps buffered ids until
		/// then.
		/// </summary>
		bool _registered;

		/// <summary>
		/// Static, so handlers outlive any single manager and must unsubscribe themselves.
		/// </summary>
		public static event Action<GraveDigging> OnGraveDugEvent;

		/// <summary>
		/// Rebuilds the id list on every read.
		/// </summary>
		public int DugCount => GetDugIds().Count;

		void Awake()
		{
			Instance = this;
		}

		void Start()
		{
			RegisterAll();
		}

		void RegisterAll()
		{
			_byId.Clear();
			_timers.Clear();
			for (int i = 0; i < graves.Count; i++)
			{
				var g = graves[i];
				if (g == null)
					continue;
				if (string.IsNullOrWhiteSpace(g.graveId))
				{
					Debug.LogError($"[GraveManager] Пустой graveId у объекта '{g.name}'.");
					continue;
				}
				// A skipped duplicate is never subscribed, respawned, saved or loaded.
				if (_byId.ContainsKey(g.graveId))
				{
					Debug.LogError($"[GraveManager] Duplicate graveId: {g.graveId}");
					continue;
				}
				_byId.Add(g.graveId, g);
				g.Dug += HandleDug;
			}
			_registered = true;

			ApplyLoadedDug();
		}

		void OnDestroy()
		{
			foreach (var kv in _byId)
			{
				if (kv.Value != null)
					kv.Value.Dug -= HandleDug;
			}
			if (Instance == this)
				Instance = null;
		}

		void HandleDug(GraveDigging grave)
		{
			if (grave == null)
				return;

			// With respawnDelay 0 or below, no timer starts and a dug grave stays dug.
			if (respawnDelay > 0f)
				StartTimer(grave.graveId);

			// Выкопанность могил — часть прогресса, а не одноразовая.
			if (SaveSystem.Instance != null)
				SaveSystem.Instance.MarkDirty();
			OnGraveDugEvent?.Invoke(grave);
		}

		void StartTimer(string graveId)
		{
			if (string.IsNullOrEmpty(graveId))
				return;

			// Перезапускаем, если копали снова до конца таймера.
			for (int i = 0; i < _timers.Count; i++)
			{
				if (_timers[i].graveId == graveId)
				{
					// Digging the same grave again restarts its countdown at the full delay rather
					// than adding a second timer.
					_timers[i].remaining = respawnDelay;
					return;
				}
			}
			_timers.Add(new RespawnTimer { graveId = graveId, remaining = respawnDelay });
		}

		void Update()
		{
			if (_timers.Count == 0)
				return;

			float dt = Time.deltaTime;
			// Iterates backwards so RemoveAt does not skip the next timer.
			for (int i = _timers.Count - 1; i >= 0; i--)
			{
				var t = _timers[i];
				// RespawnTimer is a class, so this change updates the stored entry. With a delay
				// of 60, the timer is removed and its grave reset once 60 s of frame time has
				// passed.
				t.remaining -= dt;
				if (t.remaining > 0f)
					continue;

				_timers.RemoveAt(i);
				if (_byId.TryGetValue(t.graveId, out var grave) && grave != null)
					grave.ResetGrave();
			}
		}

		public IReadOnlyList<string> GetDugIds()
		{
			var ids = new List<string>();
			foreach (var kv in _byId)
			{
				if (kv.Value != null && kv.Value.IsDug)
					ids.Add(kv.Key);
			}
			return ids;
		}

		public void ResetAll()
		{
			// Clears every pending respawn and closes every seal, not only those of dug graves.
			_timers.Clear();
			foreach (var kv in _byId)
			{
				if (kv.Value != null)
					kv.Value.ResetGrave(true);
			}
		}

		public void ApplyLoadedDugState(IEnumerable<string> dugIds)
		{
			// Null keeps any buffered ids, while an empty sequence clears them.
			if (dugIds == null)
				return;

			_loadedDug.Clear();
			foreach (var id in dugIds)
			{
				if (!string.IsNullOrEmpty(id))
					_loadedDug.Add(id);
			}
			ApplyLoadedDug();
		}

		// Печати хранятся рядом, чтобы не ломать формат.
		public void ApplyOpenedSeals(IEnumerable<string> sealIds)
		{
			if (sealIds == null)
				return;
			_loadedSeals.Clear();
			foreach (var id in sealIds)
			{
				if (!string.IsNullOrEmpty(id))
					_loadedSeals.Add(id);
			}
			ApplyLoadedDug();
		}

		public List<string> GetOpenedSealIds()
		{
			var list = new List<string>();
			foreach (var kv in _byId)
			{
				if (kv.Value != null && kv.Value.IsSealPaid)
					list.Add(kv.Key);
			}
			return list;
		}

		void ApplyLoadedDug()
		{
			if (!_registered || (_loadedDug.Count == 0 && _loadedSeals.Count == 0))
				return;

			// Seals are applied first; ForceDug would also open a required seal on its own.
			for (int i = 0; i < _loadedSeals.Count; i++)
			{
				if (_byId.TryGetValue(_loadedSeals[i], out var grave) && grave != null)
					grave.ForceSealOpened();
			}
			_loadedSeals.Clear();

			// Таймеры сбрасываются и заново запускаются для загруженных раскопанных могил.
			if (_loadedDug.Count > 0)
				_timers.Clear();
			for (int i = 0; i < _loadedDug.Count; i++)
			{
				if (!_byId.TryGetValue(_loadedDug[i], out var grave) || grave == null)
					continue;
				grave.ForceDug();
				// Each loaded dug grave restarts with the full delay, so time that had elapsed
				// before saving is not kept.
				if (respawnDelay > 0f)
					StartTimer(_loadedDug[i]);
			}
			_loadedDug.Clear();
		}

		class RespawnTimer
		{
			public string graveId;
			public float remaining;
		}
	}
}
