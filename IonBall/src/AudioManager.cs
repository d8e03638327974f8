/*
 * Holds the game's loaded sound effects, keyed by effect type, and groups of layered ambient
 * sounds, keyed by set type, in static state. Initialise must run first: it loads one effect per
 * enum name except None and creates the layer-set dictionary that the other methods index. Effects
 * play at a caller volume scaled by the master effects volume. Layers are registered with
 * AddLayerSet and started with PlayLayerSet, which also records the set that Update advances each
 * frame. The mute toggles save the current master volume and restore it when toggled back.
 */
namespace IonBall
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Media;

    public static class AudioManager
    {
        #region Declarations

        /// <summary>
        /// Each Last field holds the master volume from just before muting, so that unmuting
        /// restores it instead of leaving the volume at zero.
        /// </summary>
        private static float m_MasterAmbientVolume = 1.0f;
        private static float m_LastMasterAmbientVolume = 1.0f;
        private static float m_MasterEffectsVolume = 1.0f;
        private static float m_LastMasterEffectsVolume = 1.0f;

        private static Dictionary<SoundEffectType, SoundEffect> m_SoundEffects;
        private static Dictionary<SoundLayerSetType, List<SoundLayer>> m_LayerSets;
        /// <summary>
        /// Until PlayLayerSet runs this is the enum's default value, and Update advances that set
        /// only if one was registered under it.
        /// </summary>
        private static SoundLayerSetType m_CurrentSet;

        private static bool m_MasterAmbientMuted = false;
        private static bool m_MasterEffectsMuted = false;

        #endregion

        #region Properties

        public static float MasterAmbientVolume
        {
            get { return AudioManager.m_MasterAmbientVolume; }
        }

        public static bool MasterAmbientMuted
        {
            get { return AudioManager.m_MasterAmbientMuted; }
        }

        public static float MasterEffectsVolume
        {
            get { return AudioManager.m_MasterEffectsVolume; }
        }

        public static bool MasterEffectsMuted
        {
            get { return AudioManager.m_MasterEffectsMuted; }
        }

        #endregion

        /// <summary>
        /// Leaves the muted flags and the saved pre-mute volumes untouched, so a later mute toggle
        /// still restores from the saved values.
        /// </summary>
        internal static void SetMasterVolumes(float ambient, float effects)
        {
            m_MasterAmbientVolume = ambient;
            m_MasterEffectsVolume = effects;
        }

        /// <summary>
        /// Toggles the effects mute. For example, with a master of 0.8, muting saves 0.8 and sets
        /// the master to 0; the next call sets it back to 0.8.
        /// </summary>
        internal static void MuteSoundEffects()
        {
            if (m_MasterEffectsMuted)
            {
                m_MasterEffectsVolume = m_LastMasterEffectsVolume;
            }
            else
            {
                m_LastMasterEffectsVolume = m_MasterEffectsVolume;
                m_MasterEffectsVolume = 0f;
            }
            m_MasterEffectsMuted = !m_MasterEffectsMuted;
        }

        /// <summary>
        /// Needs Initialise to have run first, because the loop below walks m_LayerSets.
        /// </summary>
        internal static void MuteMusic()
        {
            if (m_MasterAmbientMuted)
            {
                m_MasterAmbientVolume = m_LastMasterAmbientVolume;
            }
            else
            {
                m_LastMasterAmbientVolume = m_MasterAmbientVolume;
                m_MasterAmbientVolume = 0f;
            }
            // Layers are set to full volume under the new master: silent while muted, and back to
            // the restored master when unmuted.
            foreach (KeyValuePair<SoundLayerSetType, List<SoundLayer>> pair in m_LayerSets)
            {
                for (int j = 0; j < pair.Value.Count; j++)
                {
                    pair.Value[j].SetVolume(1f);
                    pair.Value[j].SetSongsMasterVolume();
                }
            }
            m_MasterAmbientMuted = !m_MasterAmbientMuted;
        }

        #region Methods

        public static void Initialise(ContentManager content)
        {
            m_SoundEffects = new Dictionary<SoundEffectType, SoundEffect>();
            List<string> soundNames = FunctionHelper.GetNames(typeof(SoundEffectType));

            for (int i = 0; i < soundNames.Count; i++)
            {
                // Pairs name i with the enum value i, which only holds when the enum's values run
                // 0, 1, 2 and so on in the order GetNames returns them.
                SoundEffectType curSound = (SoundEffectType)System.Enum.ToObject(typeof(SoundEffectType), i);

                if (curSound != SoundEffectType.None)
                {
                    // Each asset loads from "Audio/" followed by the enum member's exact name.
                    m_SoundEffects.Add(curSound, content.Load<SoundEffect>("Audio/" + soundNames[i]));
                }
            }

            // The 3 is only the starting capacity; the dictionary grows if more set types are
            // added.
            m_LayerSets = new Dictionary<SoundLayerSetType, List<SoundLayer>>(3);
        }

        public static void PlaySound(SoundEffectType effectType)
        {
            // Pitch and pan are 0, and the volume is the master effects volume alone. An effect
            // that was never loaded, such as None, throws KeyNotFoundException.
            m_SoundEffects[effectType].Play(1f * AudioManager.MasterEffectsVolume, 0f, 0f);
        }

        public static void PlaySound(SoundEffectType effectType, float pitch)
        {
            // The overload applies the master volume.
            PlaySound(effectType, pitch, 1f);
        }

        public static void PlaySound(SoundEffectType effectType, float pitch, float volume)
        {
            // The caller's volume is a fraction of the master. For example, 0.5 with a master of
            // 0.8 plays at 0.4.
            m_SoundEffects[effectType].Play(volume * AudioManager.MasterEffectsVolume, pitch, 0f);
        }

        public static void PlaySound(string soundName)
        {
            // The name is matched case-insensitively, and Enum.Parse throws for a name that isn't
            // an enum member. The ContainsKey check then skips None, which was never loaded.
            SoundEffectType effect = (SoundEffectType)System.Enum.Parse(typeof(SoundEffectType), soundName, true);
            if (m_SoundEffects.ContainsKey(effect))
            {
                PlaySound(effect, 0f, 1f);
            }
        }

        /// <summary>
        /// Creates the set's list on first use. Layers accumulate, so adding the same layer twice
        /// puts it in the list twice.
        /// </summary>
        public static void AddLayerSet(SoundLayerSetType setType, SoundLayer layer)
        {
            if (!m_LayerSets.ContainsKey(setType))
            {
                m_LayerSets[setType] = new List<SoundLayer>();
            }

            m_LayerSets[setType].Add(layer);
        }

        /// <summary>
        /// Only sets each layer's StoppingSounds flag. An unregistered set type is ignored.
        /// </summary>
        public static void StopLayerSetType(SoundLayerSetType setType)
        {
            if (m_LayerSets.ContainsKey(setType))
            {
                List<SoundLayer> layer = m_LayerSets[setType];
                for (int i = 0; i < layer.Count; i++)
                {
                    layer[i].StoppingSounds = true;
                }
            }
        }

        public static void SetLayerVolume(SoundLayerSetType setType, float volume)
        {
            if (m_LayerSets.ContainsKey(setType))
            {
                List<SoundLayer> layer = m_LayerSets[setType];
                for (int i = 0; i < layer.Count; i++)
                {
                    layer[i].SetVolume(volume);
                }
            }
        }

        /// <summary>
        /// Unlike the stop and volume calls, this indexes directly, so an unregistered set type
        /// throws KeyNotFoundException. The current set is recorded after all its layers are
        /// activated.
        /// </summary>
        public static void PlayLayerSet(SoundLayerSetType setType)
        {
            List<SoundLayer> layer = m_LayerSets[setType];
            for (int i = 0; i < layer.Count; i++)
            {
                layer[i].Activate();
            }
            m_CurrentSet = setType;
        }

        public static void Update(double elapsed)
        {
            // The null check lets Update run before Initialise without throwing. Layers in sets
            // other than the current one are not updated.
            if (m_LayerSets != null && m_LayerSets.ContainsKey(m_CurrentSet))
            {
                List<SoundLayer> layer = m_LayerSets[m_CurrentSet];
                for (int i = layer.Count - 1; i >= 0; i--)
                {
                    layer[i].Update(elapsed);
                }
            }
        }

        public static void DisposeLayerSet(SoundLayerSetType setType)
        {
            if (m_LayerSets != null && m_LayerSets.ContainsKey(setType))
            {
                List<SoundLayer> layer = m_LayerSets[setType];
                // The loop runs backwards because it removes by index, so the indexes still to be
                // visited stay valid. The emptied list stays in the dictionary.
                for (int i = layer.Count - 1; i >= 0; i--)
                {
                    if (m_LayerSets[setType][i].UsingMediaPlayer)
                    {
                        // MediaPlayer is only stopped when the game holds control of it.
                        if (Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl)
                        {
                            Microsoft.Xna.Framework.Media.MediaPlayer.Stop();
                        }
                    }
                    m_LayerSets[setType].RemoveAt(i);
                }
            }
        }

        #endregion
    }
}
