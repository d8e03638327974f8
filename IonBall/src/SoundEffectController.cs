using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;

namespace IonBall
{
   /// <summary>
   /// Holds either a sound effect or a music track.
   /// </summary>
   public class SoundEffectController
   {
      #region Fields

      private SoundEffect m_Effect;
      private SoundEffectInstance m_Instance;
      private Song m_Song;
      private bool m_IsSong;
      private bool m_LoopSong;
      // Times are measured in seconds.
      private double m_FadeTime;
      private double m_FadeTimer;
      private FadeDirection m_FadeDirection;

      #endregion


      #region Initialise

      /// <summary>
      /// Constructs a new <see cref="SoundEffectController"/> object for a sound effect.
      /// </summary>
      public SoundEffectController(SoundEffect effect, bool loop)
      {
         m_Effect = effect;
         m_Instance = m_Effect.CreateInstance();
         m_Instance.IsLooped = loop;
      }

      /// <summary>
      /// Constructs a new <see cref="SoundEffectController"/> object for a song.
      /// </summary>
      public SoundEffectController(Song song, bool loop)
      {
         m_Song = song;
         m_IsSong = true;
         m_LoopSong = loop;
      }

      #endregion


      #region Methods

      /// <summary>
      /// Fades the sound effect in or out.
      /// </summary>
      public void Fade(FadeDirection direction, double fadeTime)
      {
         m_FadeDirection = direction;
         // The fade time has a minimum of 0.05 s, so Update still runs the fade for a zero time
         // and sets the final volume.
         m_FadeTime = Math.Max(0.05f, fadeTime);
         m_FadeTimer = 0;

         // Play the song or sound.
         if (direction == FadeDirection.In)
         {
            if (m_IsSong)
            {
               try
               {
                  // Play only in game ownership, otherwise song will restart when returning from pause menu.
                  if (MediaPlayer.GameHasControl)
                  {
                     // Volume starts at 0 so the fade starts from silence. Update then raises it
                     // over the fade time.
                     MediaPlayer.Volume = 0;
                     MediaPlayer.Play(m_Song);
                     MediaPlayer.IsRepeating = m_LoopSong;
                  }
               }
               catch (InvalidOperationException) { }
            }
            else
            {
               try
               {
                  m_Instance.Volume = 0;
                  // A sound that is already playing is not restarted, only faded in from zero
                  // again.
                  if (m_Instance.State != SoundState.Playing) m_Instance.Play();
               }
               catch (InstancePlayLimitException) { }
            }
         }
      }

      /// <summary>
      /// Sets the volume of the sound or song.
      /// </summary>
      public void SetVolume(float volume)
      {
         if (m_IsSong)
         {
            // Only the song that is playing owns the shared player volume, so a song fading out
            // does not silence the one fading in.
            if (MediaPlayer.GameHasControl && MediaPlayer.Queue.ActiveSong == m_Song)
               MediaPlayer.Volume = volume * AudioManager.MasterAmbientVolume;
         }
         else
         {
            // Songs and sounds are both scaled by the master volume here, and only here.
            m_Instance.Volume = volume * AudioManager.MasterAmbientVolume;
         }
      }

      /// <summary>
      /// Sets the master volume of the song if the reduced master volume is lower than the songs volume (design decision: song and game master volumes are tied).
      /// </summary>
      public void SetSongMasterVolume()
      {
         // This only ever lowers the song volume to the master level and never raises it.
         if (m_IsSong && MediaPlayer.GameHasControl && MediaPlayer.State == MediaState.Playing
             && AudioManager.MasterAmbientVolume < MediaPlayer.Volume)
            MediaPlayer.Volume = AudioManager.MasterAmbientVolume;
      }

      /// <summary>
      /// Updates the volume of the sound or song.
      /// </summary>
      public void Update(double elapsed)
      {
         if (m_FadeTime > 0)
         {
            m_FadeTimer += elapsed;
            float r = (float)Math.Min(1, m_FadeTimer / m_FadeTime);
            // Setting the time to zero ends the fade; the final volume is still applied on this
            // step.
            if (r == 1) m_FadeTime = 0;

            // Update volume only if in game ownership.
            this.SetVolume(m_FadeDirection == FadeDirection.Out ? 1 - r : r);
         }
      }

      #endregion


      #region Properties

      /// <summary>
      /// Returns a value indicating whether the track is a song or a sound.
      /// </summary>
      public bool IsSong
      {
         get { return m_IsSong; }
      }

      /// <summary>
      /// Indicates whether the sound or song is playing.
      /// </summary>
      public bool IsPlaying
      {
         get
         {
            if (m_IsSong)
               return MediaPlayer.State == MediaState.Playing;
            // A song controller has no instance, so this null check covers a sound whose instance
            // was never made.
            return m_Instance != null && m_Instance.State == SoundState.Playing;
         }
      }

      /// <summary>
      /// Gets the current volume of the sound.
      /// </summary>
      public float Volume
      {
         get {
            if (m_IsSong)
            {
               if (MediaPlayer.GameHasControl)
                  return MediaPlayer.Volume;
               else
                  return 0;
            }
            else
            {
               return (m_Instance != null && !m_Instance.IsDisposed ? m_Instance.Volume : 0);
            }
         }
      }

      #endregion
   }
}
