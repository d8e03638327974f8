/*
 * A boss enemy built from named parts and animated by command sequences read from an XML file. The
 * constructor builds one part data object per entry in IBGlobal.CompositeObjectInfos for the
 * texture key and links parents to children. It then parses the sequences and the order they run
 * in. Each Update does one of three things: plays the hit shake, runs the current sequence's
 * active commands and moves to the next sequence once none are unfinished, or, after hit points
 * reach zero, slides and fades the boss out. Commands can call private methods such as FireWeapon
 * by name through reflection, and all outside effects are raised through EventManager events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;

namespace IonBall.Engine
{
    // Class for a final boss in a composite enemy
    public class IBBoss : IBObject, IComposite
    {
        // the structure of the boss
        private Dictionary<string, CompositeObjectPartData> m_PartDatas;
        /// <summary>
        /// Holds the same part objects as m_PartDatas, in the order of the info list, so each
        /// info's ParentIndex is an index into this list.
        /// </summary>
        private List<CompositeObjectPartData> m_PartDatasList;

        // the sequences and sequence order 
        private Dictionary<string, List<CompositeSequenceCommand>> m_Sequences;
        /// <summary>
        /// The run order of sequence keys, each with a run-once flag and an active flag. Update
        /// steps through it and wraps back to the first entry.
        /// </summary>
        private List<SequenceListInfo> m_SequenceList;
        /// <summary>
        /// The position in m_SequenceList of the sequence being executed. Commands completing while
        /// it is 0 raise OnBossInReadyPosition.
        /// </summary>
        private int m_SequenceIndex;

        // the which part list is getting operated on
        private string m_CurrentPartKey;

        private int m_BaseHitPoints; // the max number of hits it can take
        /// <summary>
        /// Reduced by one on each accepted Hit. At zero or below the destruction sequence starts.
        /// </summary>
        private int m_HitPoints; // how many hits before destroyed
        /// <summary>
        /// True while the hit shake plays. Hit ignores further hits and Update runs no sequence
        /// commands until it clears.
        /// </summary>
        private bool m_Hit;
        private bool m_UseAltTexture; // to indicate if the alt texture should be used (on hit)
        private bool m_Destroy; // to indicate if the destroy sequence should be running
        /// <summary>
        /// Seconds since destruction began. The slide and fade finish when it reaches 5.
        /// </summary>
        private float m_DestroyTimer; // the timer to determine how far the hub should be dragged down
        private Vector2 m_DestructStartPos; // the position the hub moves from for destruction

        // for shake effect on hit
        private double m_HitTimer; // timer for the shake as boss is hit
        private float m_HitStartY; // start of the Y position before shake
        /// <summary>
        /// 1 while the hub recoils upward in the first half of the shake, 0 while it returns.
        /// </summary>
        private int m_HitRecoilDir;

        /// <summary>
        /// Set by InitialisePartData when any part's data reports BallShot.
        /// </summary>
        private bool m_BallShooter; // indicates that the boss has a ball shot in it

        /// <summary>
        /// Order matters here: the base constructor sets TextureKey, which InitialisePartData looks
        /// up. The sequence file is read once, so every command object is created here and reused
        /// for the boss's lifetime.
        /// </summary>
        internal IBBoss(string textureKey, string sequenceFile, int hitPoints)
            : base(textureKey)
        {
            // constructor for the composite boss class

            // initialise the part structure for this composite boss
            InitialisePartData();

            // read the sequence data
            ReadSequences(sequenceFile);

            // The base value is kept so Reset(true) can restore full health.
            m_BaseHitPoints = hitPoints;
            m_HitPoints = hitPoints;
        }

        #region Get Accessors
        public Dictionary<string, CompositeObjectPartData> PartDatas
        {
            get { return m_PartDatas; }
        }
        public List<CompositeObjectPartData> PartDatasList
        {
            get { return m_PartDatasList; }
        }
        public bool IsHit
        {
            get { return m_Hit; }
        }
        public bool UseAltTexture
        {
            get { return m_UseAltTexture; }
        }
        public float UnitHitPoints
        {
            // Remaining health as a fraction capped at 1. For example, 3 hits left of 12 gives
            // 0.25.
            get { return Math.Min(1.0f, (float)m_HitPoints / (float)m_BaseHitPoints); }
        }
        #endregion
        /// <summary>
        /// A rectangle the size of the hub, centred on the origin and not offset by the boss
        /// position. For example, a 120 by 80 hub gives X -60, Y -40, width 120 and height 80. A
        /// missing "hub" part makes the indexer throw KeyNotFoundException.
        /// </summary>
        public Rectangle DestructionArea
        {
            get
            {
                Rectangle r = new Rectangle();
                CompositeObjectPartData hub = PartDatas["hub"];
                r.X = (int)(-hub.Size.X / 2.0f);
                r.Y = (int)(-hub.Size.Y / 2.0f);

                r.Width = (int)hub.Size.X;
                r.Height = (int)hub.Size.Y;

                return r;
            }
        }

        internal bool BallShooter
        {
            get { return m_BallShooter; }
        }

        private void InitialisePartData()
        {
            // create the data for the parts - to be used in collision tests and animation of the parts
            m_BallShooter = false;

            m_PartDatas = new Dictionary<string, CompositeObjectPartData>();
            m_PartDatasList = new List<CompositeObjectPartData>();
            // Throws KeyNotFoundException if no part list is registered for this texture key.
            List<CompositeObjectPartInfo> infos = IBGlobal.CompositeObjectInfos[TextureKey];
            for (int i = 0; i < infos.Count; i++)
            {
                CompositeObjectPartData data = new CompositeObjectPartData(infos[i]);
                // Dictionary.Add throws ArgumentException if two parts share a PartKey.
                m_PartDatas.Add(infos[i].PartKey, data);
                m_PartDatasList.Add(data);
                if (data.BallShot)
                {
                    m_BallShooter = true;
                }
            }

            // construct the family tree
            for (int i = 0; i < infos.Count; i++)
            {
                // A ParentIndex of -1 marks a part with no parent. The list is complete before
                // this loop runs, so a child can come before its parent in the info list.
                int parentIndex = infos[i].ParentIndex;
                if (parentIndex != -1)
                {
                    // The link is set in both directions: the parent learns its child and the
                    // child learns its parent.
                    m_PartDatasList[parentIndex].AddChild(m_PartDatasList[i]);
                    m_PartDatasList[i].SetParent(m_PartDatasList[parentIndex]);
                }
            }
        }

        /// <summary>
        /// Streams the XML once, from top to bottom. Each sequence element becomes a list of
        /// commands stored under its key attribute, and the text of a sequencelist element gives
        /// the run order. Element names are compared in lower case, but command type values are
        /// compared case-sensitively.
        /// </summary>
        private void ReadSequences(string sequenceFile)
        {
            m_Sequences = new Dictionary<string, List<CompositeSequenceCommand>>();
            m_SequenceList = new List<SequenceListInfo>();

            // read the sequences from the file
            using XmlReader reader = XmlReader.Create(TitleContainer.OpenStream(sequenceFile), new XmlReaderSettings { CloseInput = true });
            // Only start elements are handled here. A sequence's own cmd children are consumed by
            // the subtree reader below.
            while (reader.Read())
            {
                // only look for startup elements
                if (reader.NodeType != XmlNodeType.Element)
                    continue;

                // get the element name
                string elementName = reader.Name;

                if (elementName.ToLower() == "sequence")
                {
                    // a sequence node
                    string sequenceKey = reader.GetAttribute("key");
                    // Commands are appended in document order, and ExecuteSequenceCommands runs
                    // them all side by side rather than one after another.
                    List<CompositeSequenceCommand> sequenceList = new List<CompositeSequenceCommand>();

                    // get all commands for this sequence
                    XmlReader subReader = reader.ReadSubtree();
                    // The subtree reader sees only this sequence element and its descendants.
                    // Closing it leaves the outer reader at the sequence's end element, so the
                    // outer loop continues with the next sibling.
                    while (subReader.Read())
                    {
                        if (subReader.NodeType != XmlNodeType.Element)
                            continue;

                        // get the element name
                        string subElementName = subReader.Name;

                        if (subElementName.ToLower() == "cmd")
                        {
                            // a command
                            string cmdType = subReader.GetAttribute("type");
                            // Optional attributes fall back to an empty string, or to 0 for time.
                            string cmdPartKey = string.Empty;
                            if (subReader.GetAttribute("partkey") != null)
                            {
                                cmdPartKey = subReader.GetAttribute("partkey");
                            }
                            // When time is missing it stays 0. After any positive elapsed, Timer /
                            // Time is then infinite, Math.Min clamps it to 1, and the command
                            // completes on its first update.
                            double cmdTime = 0.0;
                            if (subReader.GetAttribute("time") != null)
                            {
                                // Parsing with the invariant culture means "1.5" reads the same
                                // whatever the machine's locale.
                                cmdTime = double.Parse(subReader.GetAttribute("time"), System.Globalization.CultureInfo.InvariantCulture);
                            }

                            string cmdSound = string.Empty;
                            if (subReader.GetAttribute("sound") != null)
                            {
                                cmdSound = subReader.GetAttribute("sound");
                            }

                            string cmdEndSound = string.Empty;
                            if (subReader.GetAttribute("endsound") != null)
                            {
                                cmdEndSound = subReader.GetAttribute("endsound");
                            }

                            // create command
                            CompositeSequenceCommand cmd = new CompositeSequenceCommand(cmdType, cmdPartKey, cmdTime, cmdSound, cmdEndSound);
                            // Only the fields for the command's own type are filled; the others
                            // keep their defaults.
                            if (cmdType == "position")
                            {
                                // position
                                if (subReader.GetAttribute("positionx") != null)
                                {
                                    cmd.PositionX = float.Parse(subReader.GetAttribute("positionx"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    // NullPosition marks an axis the command leaves alone.
                                    // ExecuteSequenceCommands then keeps the part's stored
                                    // coordinate on that axis.
                                    cmd.PositionX = IBGlobal.NullPosition;
                                }
                                if (subReader.GetAttribute("positiony") != null)
                                {
                                    cmd.PositionY = float.Parse(subReader.GetAttribute("positiony"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    cmd.PositionY = IBGlobal.NullPosition;
                                }
                            }
                            else if (cmdType == "positionrange")
                            {
                                // random position
                                float posX = IBGlobal.NullPosition, posY = IBGlobal.NullPosition;

                                // At run time an axis is randomised only when its min is given. An
                                // axis without a min keeps the part's current coordinate.
                                if (subReader.GetAttribute("minpositionx") != null)
                                {
                                    posX = float.Parse(subReader.GetAttribute("minpositionx"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (subReader.GetAttribute("minpositiony") != null)
                                {
                                    posY = float.Parse(subReader.GetAttribute("minpositiony"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                cmd.PositionMin = new Vector2(posX, posY);

                                posX = IBGlobal.NullPosition;
                                posY = IBGlobal.NullPosition;

                                if (subReader.GetAttribute("maxpositionx") != null)
                                {
                                    posX = float.Parse(subReader.GetAttribute("maxpositionx"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                if (subReader.GetAttribute("maxpositiony") != null)
                                {
                                    posY = float.Parse(subReader.GetAttribute("maxpositiony"), System.Globalization.CultureInfo.InvariantCulture);
                                }
                                cmd.PositionMax = new Vector2(posX, posY);
                            }
                            else if (cmdType == "move")
                            {
                                // move offset
                                string[] offsetData = subReader.GetAttribute("offset").Split(',');
                                // The offset is written as two integers, so "10,-20" gives (10,
                                // -20). A missing offset attribute makes Split throw on null.
                                Vector2 offset = new Vector2(int.Parse(offsetData[0]), int.Parse(offsetData[1]));
                                cmd.Offset = offset;
                            }
                            else if (cmdType == "rotate")
                            {
                                // rotate
                                int rotate = int.Parse(subReader.GetAttribute("rotation"));                                
                                // Rotations in the file are in degrees and are stored in radians,
                                // as the rotaterange bounds are by their setters.
                                cmd.SelectedRotation = MathHelper.ToRadians(rotate);
                            }
                            else if (cmdType == "rotaterange")
                            {
                                // random rotate
                                int ratateMin = int.Parse(subReader.GetAttribute("rotatemin"));
                                int ratateMax = int.Parse(subReader.GetAttribute("rotatemax"));
                                cmd.RotateMin = ratateMin;
                                cmd.RotateMax = ratateMax;
                            }
                            else if (cmdType == "wait")
                            {
                                // wait
                                double waitTime = double.Parse(subReader.GetAttribute("waittime"), System.Globalization.CultureInfo.InvariantCulture);
                                cmd.WaitTime = waitTime;
                            }
                            else if (cmdType == "executemethod")
                            {
                                // execute method
                                string method = subReader.GetAttribute("method");
                                // The text may carry arguments, for example "FireWeaponR('1.57')".
                                // It is split into a name and arguments only when the command
                                // runs.
                                cmd.MethodName = method;
                            }
                            else if (cmdType == "sequence")
                            {
                                // execute sequence
                                string sequenceName = subReader.GetAttribute("sequencekey");

                                // A nested sequence is inlined by copying references to its
                                // command objects, so it must appear earlier in the file or the
                                // lookup throws. Both lists then share those instances, including
                                // their Active, Timer and chosen target values.
                                for (int i = 0; i < m_Sequences[sequenceName].Count; i++)
                                {
                                    sequenceList.Add(m_Sequences[sequenceName][i]);
                                }
                            }

                            // add to the list
                            if (cmdType != "sequence")
                                sequenceList.Add(cmd);
                        }

                    }

                    // add to the dictionary
                    subReader.Close();
                    // Throws ArgumentException if two sequences use the same key.
                    m_Sequences.Add(sequenceKey, sequenceList);
                }
                else if (elementName.ToLower() == "sequencelist")
                {
                    // a sequence list - the order to execute the sequences

                    reader.Read(); // to the data
                    // reader.Read above moves onto the text node. All whitespace is then removed,
                    // so "intro[],\n attack, attack" becomes "intro[],attack,attack".
                    Regex regEx = new Regex(@"\s+", RegexOptions.Multiline);
                    string listData = regEx.Replace(reader.Value, "");

                    // get the sequence order
                    string[] lists = listData.Split(',');

                    for (int i = 0; i < lists.Length; i++)
                    {
                        // A "[]" marker flags a sequence that plays only once. For example,
                        // "intro[]" gives key "intro" with runOnce true.
                        bool runOnce = lists[i].IndexOf("[]") > -1;
                        string key = lists[i];
                        if (runOnce)
                        {
                            // remove the [] because we got it from the brackets not the string
                            key = key.Replace("[]", "");
                        }
                        // Keys are not checked against m_Sequences here. An unknown key throws
                        // only when ExecuteSequenceCommands or ActivateCommands looks it up.
                        m_SequenceList.Add(new SequenceListInfo(key, runOnce));
                    }

                }               
            }
            reader.Close();
        }

        /// <summary>
        /// Used when an executemethod command names FireWeapon with no arguments. The empty string
        /// selects the part's own projectile texture.
        /// </summary>
        private void FireWeapon()
        {
            FireWeapon(string.Empty);
        }

        /// <summary>
        /// Relies on m_CurrentPartKey, which ExecuteSequenceCommands sets just before invoking a
        /// method. It therefore acts on the part of the command that called it.
        /// </summary>
        private void FireWeapon(string projectileTexture)
        {
            // fire a projectile overriding the current settings for texture to fire
            CompositeObjectPartData part = m_PartDatas[m_CurrentPartKey];
            // Enum.Parse below throws if the chosen texture key does not name a ProjectileType,
            // ignoring case.
            string projTexture = projectileTexture == string.Empty ? part.ProjectileTextureKey : projectileTexture;

            // calculate the position for the projectile to be fired from
            float angle = MathHelper.ToRadians(MathHelper.ToDegrees(part.Rotation) + part.WeaponRotationOffset);            
            // The part's rotation is moved to degrees, the weapon offset is added, and the sum
            // goes back to radians. For example, rotation 0 with offset 90 and projection 40 puts
            // the shot about (0, 40) from the part's position.
            Vector2 projectVector = new Vector2((float)Math.Cos(angle) * part.WeaponProjection, (float)Math.Sin(angle) * part.WeaponProjection);
            Vector2 projectPos = part.Position + projectVector;

            // get the projectile type
            ProjectileType projectileType = (ProjectileType)Enum.Parse(typeof(ProjectileType), projTexture, true);

            // fire the projectile
            EventManager.ProjectileFiredEventArgs e = new EventManager.ProjectileFiredEventArgs(projectPos, angle, projTexture, projectileType, part.ProjectileVelocity);
            // The projectile itself is created by whatever handles this event.
            EventManager.OnProjectileFired(e);
        }

        /// <summary>
        /// The argument arrives as a string because executemethod passes its arguments as strings.
        /// The value is treated as radians (it goes through ToDegrees), so "1.5708" with offset 0
        /// fires at about a quarter turn. The texture always comes from the part.
        /// </summary>
        private void FireWeaponR(string rotation)
        {
            // fire a projectile overriding the current settings for angle to fire
            float rot = float.Parse(rotation, System.Globalization.CultureInfo.InvariantCulture);
            CompositeObjectPartData part = m_PartDatas[m_CurrentPartKey];

            // calculate the position for the projectile to be fired from            
            float angle = MathHelper.ToRadians(MathHelper.ToDegrees(rot) + part.WeaponRotationOffset);
            Vector2 projectVector = new Vector2((float)Math.Cos(angle) * part.WeaponProjection, (float)Math.Sin(angle) * part.WeaponProjection);
            Vector2 projectPos = part.Position + projectVector;

            // get the projectile type
            ProjectileType projectileType = (ProjectileType)Enum.Parse(typeof(ProjectileType), part.ProjectileTextureKey, true);

            // fire the projectile
            EventManager.ProjectileFiredEventArgs e = new EventManager.ProjectileFiredEventArgs(projectPos, angle, part.ProjectileTextureKey, projectileType, part.ProjectileVelocity);
            EventManager.OnProjectileFired(e);
        }

        private bool ExecuteSequenceCommands(double elapsed)
        {
            // executes the command sequence at the current index
            bool ongoing = false;

            // Runs all still-active commands of the current sequence side by side for this frame,
            // and returns true while any of them is unfinished. On a command's first frame, marked
            // by Timer 0, it picks random targets, calls the named method and plays the start
            // sound. After that, progress is Timer / Time, clamped to 1.
            List<CompositeSequenceCommand> commands = m_Sequences[m_SequenceList[m_SequenceIndex].Key];
            for (int i = 0; i < commands.Count; i++)
            {
                CompositeSequenceCommand command = commands[i];
                // Finished commands stay inactive until ActivateCommands re-arms them.
                if (command.Active)
                {
                    // This is set before any method call, so the FireWeapon overloads act on this
                    // command's part.
                    m_CurrentPartKey = command.PartKey;
                    CompositeObjectPartData part = m_PartDatas[m_CurrentPartKey];
                    // Timer is reset to 0 when a command finishes, so this first-frame branch runs
                    // again each time the sequence is re-armed. A new random target is then chosen
                    // each time.
                    if (command.Timer == 0)
                    {                        
                        if (command.CommandType == "positionrange")
                        {
                            // set a random position
                            float posX = part.Position.X, posY = part.Position.Y;
                            if (command.PositionMin.X != IBGlobal.NullPosition)
                            {
                                // The random X lies between the command's min and max X. Y is
                                // handled the same way below.
                                posX = RandomHelper.GetRandomFloat(command.PositionMin.X, command.PositionMax.X);
                            }
                            if (command.PositionMin.Y != IBGlobal.NullPosition)
                            {
                                posY = RandomHelper.GetRandomFloat(command.PositionMin.Y, command.PositionMax.Y);
                            }
                            command.SelectedPosition = new Vector2(posX, posY);
                        }
                        else if (command.CommandType == "rotaterange")
                        {
                            // set a random angle
                            float angle = RandomHelper.GetRandomFloat(command.RotateMin, command.RotateMax);
                            command.SelectedRotation = angle;
                        }
                        else if (command.CommandType == "executemethod")
                        {
                            // execute a method
                            if (command.MethodName.Contains('('))
                            {
                                // method has some arguments
                                int argIndex = command.MethodName.IndexOf('(') + 1;
                                // For "FireWeaponR('1.57')", argIndex points just after '(' and
                                // the quotes and brackets are stripped, giving args ["1.57"] and
                                // methodName "FireWeaponR". Every argument is passed as a string,
                                // so target methods must take string parameters.
                                string argsString = command.MethodName.Substring(argIndex).Replace("(", "").Replace(")", "").Replace("'", "");
                                string[] args = argsString.Split(',');

                                // get the method name
                                string methodName = command.MethodName.Substring(0, argIndex - 1);

                                // get the method using the name and the types of the args
                                // special case for the string version of firWeapon because theres 2 methods with the same name                                
                                if (methodName.ToLower() == "fireweapon")
                                {
                                    // Looking up by name alone would match both FireWeapon
                                    // overloads and throw AmbiguousMatchException, so the string
                                    // signature is asked for explicitly.
                                    System.Type[] types = { typeof(string) };
                                    MethodInfo method = this.GetType().GetMethod(methodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, types, null);
                                    method.Invoke(this, args);
                                }
                                else
                                {
                                    // invoke the method on this object with the args
                                    MethodInfo method = this.GetType().GetMethod(methodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod);
                                    // This lookup uses the name only, so it works only for private
                                    // instance methods that are not overloaded.
                                    method.Invoke(this, args);
                                }
                            }
                            else
                            {
                                // method doesnt take args
                                System.Type[] types = new System.Type[0];
                                // The empty type array selects the parameterless overload, so
                                // "FireWeapon" resolves to FireWeapon().
                                MethodInfo method = this.GetType().GetMethod(command.MethodName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, types, null);
                                method.Invoke(this, null);
                            }
                        }

                        // sound
                        if (command.Sound != string.Empty)
                        {
                            EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs(command.Sound));
                        }

                    }
                    // Timer advances on every frame, including the first.
                    command.Timer += elapsed;
                    // For example, Time 2.0 with Timer 0.5 gives 0.25.
                    double percent = Math.Min(1.0, command.Timer / command.Time);

                    if (command.CommandType == "position")
                    {
                        // position change
                        Vector2 endPos = new Vector2(command.PositionX != IBGlobal.NullPosition ? command.PositionX : part.StoredPosition.X,
                                                     command.PositionY != IBGlobal.NullPosition ? command.PositionY : part.StoredPosition.Y);
                        // Runs from the stored position to the end point, with each control point
                        // doubled. The stored position changes only when a command finishes, so
                        // the start of the curve stays fixed for the whole command.
                        part.Position = MathsHelper.GetBezier(part.StoredPosition, part.StoredPosition, endPos, endPos, (float)percent);
                    }
                    else if (command.CommandType == "positionrange")
                    {
                        part.Position = MathsHelper.GetBezier(part.StoredPosition, part.StoredPosition, command.SelectedPosition, command.SelectedPosition, (float)percent);
                    }
                    else if (command.CommandType == "move")
                    {
                        // move offset
                        part.Offset = part.StoredOffset + (command.Offset) * (float)percent;
                    }
                    else if (command.CommandType == "rotate" || command.CommandType == "rotaterange")
                    {
                        // rotation change
                        part.Rotation = MathsHelper.ArcLerp(part.StoredRotation, command.SelectedRotation, (float)percent);
                    }
                    
                    // Keeps the boss's own position in step with whichever part is flagged as
                    // root.
                    if (part.Root)
                    {
                        // update the boss position too
                        position = part.Position;
                    }

                    // Collision circles are rebuilt every frame so they match the part's new
                    // position, rotation and offset.
                    part.CalculateCollisionCircles();

                    // percent reaches exactly 1.0 only through the Math.Min clamp, that is, once
                    // Timer is at least Time.
                    if (percent == 1.0)
                    {
                        // finished command. save the command data and dont execute it again
                        if (m_SequenceIndex == 0)
                            EventManager.OnBossInReadyPosition(new EventManager.IBEventArgs(this));

                        // Inactive stops the command repeating. The zeroed timer lets the
                        // first-frame branch run when ActivateCommands re-arms it.
                        command.Active = false;
                        command.Timer = 0.0;

                        // save the start position, rotation, and offsets as the values after these commands
                        part.StoredPosition = part.Position;
                        part.StoredRotation = part.Rotation;
                        part.StoredOffset = part.Offset;
                        
                        // end sound
                        if (command.EndSound != string.Empty)
                        {
                            EventManager.OnPlaySound(new EventManager.PlaySoundEventArgs(command.EndSound));
                        }
                    }
                    else
                    {
                        // One unfinished command keeps the whole sequence running.
                        ongoing = true;
                    }
                }
            }

            // Also returns false for an empty sequence or one whose commands are all inactive, so
            // Update moves on in the same frame.
            return ongoing;
        }

        /// <summary>
        /// Re-arms every command of the sequence at this point in the order. Inlined nested
        /// commands are shared instances, so they are re-armed wherever else they appear too.
        /// </summary>
        private void ActivateCommands(int sequenceIndex)
        {
            // set the commands ready to be executed again
            List<CompositeSequenceCommand> commands = m_Sequences[m_SequenceList[sequenceIndex].Key];
            for (int i = 0; i < commands.Count; i++)
            {
                commands[i].Active = true;
            }
        }

        /// <summary>
        /// Hits that land during a running shake are ignored, so hits less than about 0.2 s apart
        /// count once. The score grows with the boss index: index 2 gives 150 + 150 = 300.
        /// </summary>
        internal void Hit(Vector2 hitPosition)
        {
            // hit the boss
            if (m_Hit)
            {
                // already being hit
                return;
            }

            m_Hit = true;
            m_HitTimer = 0.0;
            // The shake is measured from the boss's Y at the moment of the hit.
            m_HitStartY = position.Y;
            m_HitRecoilDir = 1;

            int score = 150 + 75 * GameInfo.BossIndex;
            GameInfo.AddScore(score);

            m_HitPoints--;
            if (m_HitPoints <= 0)
            {
                // Clearing Active stops the command sequences. Setting m_Destroy keeps Update
                // running the slide, which starts from where the hub is now.
                EventManager.OnBossDestructionSequence(new EventManager.IBEventArgs(this));
                Active = false;
                m_Destroy = true;
                m_DestroyTimer = 0.0f;
                m_DestructStartPos = PartDatas["hub"].Position;
            }

            // The alternate texture stays on until the shake ends in Update.
            m_UseAltTexture = true;

            // Also raised for the killing hit, after the destruction event.
            EventManager.OnBossHit(new EventManager.BossHitEventArgs(this, hitPosition));
        }

        /// <summary>
        /// With activated true, the boss restarts from the first sequence with full health and no
        /// hit under way, and every command in the order is re-armed.
        /// </summary>
        internal override void Reset(bool activated)
        {
            base.Reset(activated);

            if (activated)
            {
                // reset the starting command sequence
                m_SequenceIndex = 0;
                // a new play starts with full hit points and no hit under way
                m_HitPoints = m_BaseHitPoints;
                m_Hit = false;
                m_UseAltTexture = false;
                for (int i = 0; i < m_SequenceList.Count; i++)
                {
                    ActivateCommands(i);
                }
            }
            // Cleared in both cases. Update calls Reset(false) when the destruction slide ends,
            // which is what stops the destruction branch.
            m_Destroy = false;
        }

        /// <summary>
        /// Also sets the hub's stored position, so the next position, move or rotate command starts
        /// from here rather than from an old spot.
        /// </summary>
        internal void ResetPositions(Vector2 hubPosition)
        {
            // this just resets the positions to the start values, rotation and scaling are unaffected
            position = hubPosition;

            // get the hub part and store the position
            m_PartDatas["hub"].Position = hubPosition;
            m_PartDatas["hub"].StoredPosition = hubPosition;

            // call the update method on the part which will position the other parts
            m_PartDatas["hub"].Update();

            
        }

        /// <summary>
        /// Inactive bosses do nothing unless they are being destroyed. A running shake takes the
        /// whole frame. Otherwise one sequence or destruction step runs, then the hub update
        /// repositions the parts below it.
        /// </summary>
        internal override void Update(double elapsed)
        {
            if (!Active && !m_Destroy)
                return;

            CompositeObjectPartData rootPart = m_PartDatas["hub"];

            // Records the hub position before anything moves it this frame.
            LastPosition = rootPart.Position;

            if (m_Hit)
            {
                // shake the hub up and down
                m_HitTimer += elapsed;
                // Each half of the shake lasts 0.1 s: up, then back down, for 0.2 s in total.
                float t = (float)Math.Min(1.0, m_HitTimer / 0.1f);

                
                // p goes from 0 to 1 while recoiling, then from 1 back to 0. The hub moves up to
                // 10 units above its start (smaller Y) and returns.
                float p = m_HitRecoilDir == 1 ? t : 1.0f - t;
                position.Y = MathHelper.Lerp(m_HitStartY, m_HitStartY - 10.0f, p);
                rootPart.Position = new Vector2(rootPart.Position.X, position.Y);
                rootPart.Update();

                // The red component falls from 255 to 0 at the top of the recoil and returns to
                // 255 as the hub comes back.
                DiffuseComponent = new Vector3(255.0f * (1.0f - p), 255.0f, 255.0f);

                if (t == 1.0f)
                {
                    // First half done: reverse direction and restart the timer for the return
                    // half.
                    if (m_HitRecoilDir == 1)
                    {
                        m_HitRecoilDir = 0;
                        m_HitTimer = 0;
                        return;
                    }
                    // Second half done: new hits are accepted again, and sequences resume on the
                    // next frame.
                    m_Hit = false;
                    m_UseAltTexture = false;
                }

                
                // The hub was already updated above, so skipping the final update loses nothing
                // this frame.
                return;
            }

            if (!m_Destroy)
            {
                // execute the current command list
                bool ongoing = false;

                SequenceListInfo sequenceInfo = m_SequenceList[m_SequenceIndex];
                // A run-once sequence that has already played is inactive. ongoing stays false, so
                // the index moves past it in this same frame.
                if (sequenceInfo.Active)
                {
                    ongoing = ExecuteSequenceCommands(elapsed);
                }

                if (!ongoing)
                {
                    // move to the next one in the sequence order
                    if (m_SequenceList[m_SequenceIndex].RunOnce)
                    {
                        // disable the current sequence - cant run it again
                        SequenceListInfo seq = m_SequenceList[m_SequenceIndex];
                        // Marks the entry so it is skipped when the order comes round again.
                        seq.Active = false;
                        m_SequenceList[m_SequenceIndex] = seq;
                    }

                    // update the positions in the command data ready to run those commands again
                    ActivateCommands(m_SequenceIndex);


                    m_SequenceIndex++;

                    // With three entries, the index goes 2, then 3, then wraps to 0.
                    if (m_SequenceIndex >= m_SequenceList.Count)
                    {
                        m_SequenceIndex = 0;
                    }
                }           
            }
            else
            {
                // boss destructive sequence
                m_DestroyTimer += (float)elapsed;
                // The destruction lasts 5 s. After 2.5 s, t is 0.5 and Alpha is 0.5.
                float t = Math.Min(1.0f, m_DestroyTimer / 5.0f);

                // move the position down
                rootPart.Position = MathsHelper.GetBezier(m_DestructStartPos, m_DestructStartPos, new Vector2(rootPart.Position.X, IBGlobal.PlayArea.Bottom + 70.0f), new Vector2(rootPart.Position.X, IBGlobal.PlayArea.Bottom + 100.0f), t);
                // The hub slides from where it was when destroyed to below the bottom of the play
                // area, keeping its X.
                position = rootPart.Position;

                // fade out
                Alpha = 1.0f - t;

                // Because Active was already cleared in Hit, once Reset(false) clears m_Destroy
                // every later Update returns immediately.
                if (t == 1.0f)
                {
                    EventManager.OnBossLevelCompleted(new EventManager.IBEventArgs(this));
                    // finished destructive sequence
                    Reset(false);
                }
            }

            // Repositions the hub's child parts after this frame's sequence or destruction step.
            rootPart.Update();
        }
        
    }


}
