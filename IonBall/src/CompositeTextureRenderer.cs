using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Content;
using IonBall.Engine;

namespace IonBall
{
    /// <summary>
    /// Utility class that provides animations for composite textures.
    /// CompositeTextures are collections of textures with data attached, and this set of classes
    /// take those data files and perform drawing with them. Parts of a composite texture map may
    /// be added to a group, which can then be called on to independently draw, or parts of the
    /// composite may be modified directly.
    /// </summary>
    public class CompositeTextureRenderer
    {
        #region Construction
        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="parentScene">The scene that contains the composite, and needs to draw it</param>
        /// <param name="infoFile">The xml file (from build in) that holds all the composite data</param>
        public CompositeTextureRenderer(Scene parentScene, string infoFile)
        {
            // Save the parent scene pointer, so we don't have to pass it again and again
            m_ParentScene = parentScene;

            // Parse the info file
            ParseInfoFile(infoFile);
        }

        /// <summary>
        /// Uses an XML file to add the necessary information to our class about the composite parts to draw.
        /// </summary>
        /// <param name="file">The xml file that holds all the information required to batch up draw information for the composites</param>
        private void ParseInfoFile(string file)
        {
            // Create and init our containers
            m_Sections = new Dictionary<string, List<string>>();
            // Maps each texture name to the texture loaded through the parent scene's Content.
            m_CompositeTextures = new Dictionary<string, Texture2D>();
            // Maps texture name to part key to part. Lookups use the enum name of CompositeType,
            // so texture names must match those names exactly.
            m_CompositeTextureInfos = new Dictionary<string, Dictionary<string, CompositeTexturePart>>();

            // Our XmlReader object
            using XmlReader xmlReader = XmlReader.Create(TitleContainer.OpenStream(file), new XmlReaderSettings { CloseInput = true });

            // While there are still nodes to read
            while (xmlReader.Read())
            {
                // We only care about element nodes
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    // Current element we are reading in
                    string elementName = xmlReader.Name;

                    #region Read the section elements
                    // Element names are compared case-insensitively. A section lists part keys
                    // split on commas; spaces are not trimmed, so the keys must be written without
                    // them. A duplicate section name throws from Dictionary.Add.
                    if (elementName.ToLower() == "section")
                    {
                        // First get all the part keys
                        char[] seperators = {','};
                        // Throws if a section element has no partkeys attribute.
                        string[] partKeys = xmlReader.GetAttribute("partkeys").Split(seperators);
                        List<string> sectionPartKeys = new List<string>(partKeys.Length);

                        // Add them to the list
                        for (int i = 0; i < partKeys.Length; i++)
                            sectionPartKeys.Add(partKeys[i]);

                        // Now we have everything, and we can add this section to our group
                        m_Sections.Add(xmlReader.GetAttribute("name"), sectionPartKeys);
                    }
                    #endregion

                    // else if it's a texture element, read all the associated data within that element
                    #region Read the texture element
                    if (elementName.ToLower() == "texture")
                    {
                        // Bounds, handle, position and scale are all comma-separated lists.
                        char[] seperators = {','};

                        // Temporary collection of composite texture parts
                        Dictionary<string, CompositeTexturePart> tempTextureParts = new Dictionary<string, CompositeTexturePart>();

                        // Our texture source
                        string texture = xmlReader.GetAttribute("name");

                        // Add the texture to the collection, as well as creating our extra information for
                        // it further down
                        m_CompositeTextures.Add(texture, m_ParentScene.Content.Load<Texture2D>(texture));

                        // Create a subtree elements for texture parts
                        XmlReader partReader = xmlReader.ReadSubtree();

                        // Read through the part elements
                        while (partReader.Read())
                        {
                            // The part elements are stored in the subtree elements
                            string partElement = partReader.Name;

                            // Make sure it's a composite part that we're reading
                            if (partElement.ToLower() == "part")
                            {
                                // Get the ket name that will uniquely identify this part
                                string key = partReader.GetAttribute("key");

                                // Get the bounds the key represents in the composite texture map
                                string[] boundsArray = partReader.GetAttribute("bounds").Split(seperators);
                                // Bounds are x, y, width and height in pixels. There must be at
                                // least four values, or indexing throws. Numbers are parsed with
                                // the current culture here, unlike the floats below.
                                Rectangle bounds = new Rectangle(int.Parse(boundsArray[0]), int.Parse(boundsArray[1]),
                                                                  int.Parse(boundsArray[2]), int.Parse(boundsArray[3]));

                                // If it is animating, store how many frames there are for it, and it anim speed
                                int frames = 1;
                                // Optional attributes fall back to frames 1, animSpeed 1, handle
                                // (0,0) and alpha 1.
                                if (partReader.GetAttribute("frames") != null)
                                    frames = int.Parse(partReader.GetAttribute("frames"));

                                // Parsed with InvariantCulture so a '.' decimal point works
                                // whatever the device's locale.
                                double animSpeed = 1;
                                if (partReader.GetAttribute("animspeed") != null)
                                    animSpeed = double.Parse(partReader.GetAttribute("animspeed"), System.Globalization.CultureInfo.InvariantCulture);

                                // If it has a handle, set it, if not set it to the top-left corner
                                Vector2 handle = Vector2.Zero;
                                // The handle is the origin used for rotation and positioning,
                                // given relative to the part's region.
                                if (partReader.GetAttribute("handle") != null)
                                {
                                    string[] handleArray = partReader.GetAttribute("handle").Split(seperators);
                                    // A handle with fewer than two values throws.
                                    handle = new Vector2(float.Parse(handleArray[0], System.Globalization.CultureInfo.InvariantCulture),
                                                          float.Parse(handleArray[1], System.Globalization.CultureInfo.InvariantCulture));
                                }

                                // Add the alpha if it's there to
                                float alpha = 1;
                                // Alpha is read on the part but is stored in each of that part's
                                // draw infos.
                                if (partReader.GetAttribute("alpha") != null)
                                    alpha = float.Parse(partReader.GetAttribute("alpha"), System.Globalization.CultureInfo.InvariantCulture);

                                // Create our composite part object with the read data
                                CompositeTexturePart compositeTexturePart = new CompositeTexturePart(key, bounds, frames, animSpeed, handle);

                                // Read the part information. There may be multiple drawinfo instances, which reference this part.
                                // For example, two animating buttons may be identical but in two different places, so instead of having
                                // two parts with two entries in the composite texture, we can have one part, and to collections for the
                                // two different render work that needs to be done.
                                XmlReader infoReader = partReader.ReadSubtree();
                                // One part can have several drawinfo children, each drawing the
                                // same region at a different place.
                                while (infoReader.Read())
                                {
                                    // The part elements are stored in the subtree elements
                                    string infoElement = infoReader.Name;

                                    // Make sure it's a composite part that we're reading
                                    if (infoReader.NodeType == XmlNodeType.Element && infoElement.ToLower() == "drawinfo")
                                    {
                                        // Get the position in the world where this part should be rendered
                                        string[] renderPosition = infoReader.GetAttribute("position").Split(seperators);
                                        // The position is parsed as integers, so a fractional
                                        // value throws a FormatException.
                                        Vector2 position = new Vector2(int.Parse(renderPosition[0]), int.Parse(renderPosition[1]));

                                        // Get the mirror x and y settings. This assumes they are not mirrored like on default
                                        bool mirrorX = false;
                                        // Only the exact string "1" turns mirroring on; any other
                                        // value leaves it off.
                                        if (infoReader.GetAttribute("mirrorx") != null)
                                            mirrorX = (infoReader.GetAttribute("mirrorx") == "1");

                                        // Same rule for vertical mirroring: only "1" turns it on.
                                        bool mirrorY = false;
                                        if (infoReader.GetAttribute("mirrory") != null)
                                            mirrorY = (infoReader.GetAttribute("mirrory") == "1");

                                        // Set the scale, with a default of 1 being usual size
                                        Vector2 scale = Vector2.One;
                                        // Scale is a pair: x first, then y.
                                        if (infoReader.GetAttribute("scale") != null)
                                        {
                                            // Get the scale from the it's array and manually parse into a vector
                                            string[] scaleArray = infoReader.GetAttribute("scale").Split(seperators);
                                            // Parsed as double, then narrowed to float.
                                            scale = new Vector2((float) double.Parse(scaleArray[0], System.Globalization.CultureInfo.InvariantCulture),
                                                                 (float) double.Parse(scaleArray[1], System.Globalization.CultureInfo.InvariantCulture));
                                        }

                                        // Set the rotation off the composite part if it has any
                                        float rotation = 0;
                                        // Passed straight to SpriteBatch.Draw, which takes
                                        // rotation in radians.
                                        if (infoReader.GetAttribute("rotation") != null)
                                            rotation = float.Parse(infoReader.GetAttribute("rotation"), System.Globalization.CultureInfo.InvariantCulture);

                                        // Create our object and add it to the composite part object
                                        CompositeDrawInfo drawInfo = new CompositeDrawInfo(position, mirrorX, mirrorY, scale, rotation, alpha);
                                        // Draw infos keep the order they appear in the file, and
                                        // that order is their index.
                                        compositeTexturePart.AddDrawInfo(drawInfo);
                                    }
                                }
                                // Closing the subtree reader moves the parent reader to the end of
                                // the part element.
                                infoReader.Close();

                                // Add the new texture part to the list of data we have
                                tempTextureParts.Add(key, compositeTexturePart);
                            } // End if element type is a texture part
                        }
                        // Closing the subtree reader leaves xmlReader at the end of the texture
                        // element, so its own loop continues after it.
                        partReader.Close();

                        // Only add the texture part once it's all been completed
                        m_CompositeTextureInfos.Add(texture, tempTextureParts);
                    } // End if the element is a texture
                    #endregion

                } // End if the element is a standard element
            }
            xmlReader.Close();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Public method that returns a draw information packet for a part, when the draw index is known.
        /// The packet holds information on how to draw part this part, what with rotation, scale, mirroring etc.
        /// </summary>
        /// <param name="composite">The composite object that this part is in</param>
        /// <param name="partKey">The part of the composite object that we want draw information for</param>
        /// <param name="drawInfoIndex">The index to the part's draw information that we want to return</param>
        /// <returns>Collection of information that relates to drawing the requested texture part</returns>
        public CompositeDrawInfo GetDrawInfo(CompositeType composite, String partKey, int drawInfoIndex)
        {
            // First convert the type to a string
            string keyValue = Enum.GetName(typeof(CompositeType), composite);

            // Ensure that the requested data is available
            if (!m_CompositeTextureInfos.ContainsKey(keyValue))
                throw new KeyNotFoundException(string.Format("The composite type {0} was not found in the texture collection", keyValue));
            // Part keys are compared case-sensitively, unlike element names.
            if (!m_CompositeTextureInfos[keyValue].ContainsKey(partKey))
                throw new KeyNotFoundException(string.Format("The part key {0} was not found in the composite texture {1}", partKey, keyValue));
            // Valid indices run from 0 to DrawInfos.Count - 1.
            if (drawInfoIndex < 0 || drawInfoIndex >= m_CompositeTextureInfos[keyValue][partKey].DrawInfos.Count )
                throw new ArgumentOutOfRangeException(string.Format("The composite draw info collection of texture {0} and part {1} does not include index {2}", keyValue, partKey, drawInfoIndex));

            // Return the data
            return m_CompositeTextureInfos[keyValue][partKey].DrawInfos[drawInfoIndex];
        }

        /// <summary>
        /// Public method that provides details on the position of a texture part within the composite, not on screen.
        /// Where is this element in the source texture map. This is used to further narrow the number of parts to draw in a world space
        /// by providing it's region in the overall map.
        /// </summary>
        /// <param name="composite">The composite object that this part is in</param>
        /// <param name="partKey">The part of the composite object that we want texture region information for</param>
        public CompositeTexturePart GetTexturePart(CompositeType composite, String partKey)
        {
            // First convert the type to a string
            string keyValue = Enum.GetName(typeof(CompositeType), composite);

            // Ensure that the requested data is available
            if (!m_CompositeTextureInfos.ContainsKey(keyValue))
                throw new KeyNotFoundException(string.Format("The composite type {0} was not found in the texture collection", keyValue));
            // Returns the shared part object, so changes to it affect every later draw.
            if (!m_CompositeTextureInfos[keyValue].ContainsKey(partKey))
                throw new KeyNotFoundException(string.Format("The part key {0} was not found in the composite texture {1}", partKey, keyValue));

            // Return the data
            return m_CompositeTextureInfos[keyValue][partKey];
        }

        #region Change composite parts

        /// <summary>
        /// Sets the position of a composite part.
        /// </summary>
        /// <param name="composite">The composite object that this part is in</param>
        /// <param name="partKey">The part of the composite object that position should be modified for</param>
        /// <param name="drawInfoIndex">The index of the part that needs to have a new position</param>
        /// <param name="position">The new position</param>
        public void SetPosition(CompositeType composite, String partKey, int drawInfoIndex, Vector2 position)
        {
            // Passing false for both flags sets both axes.
            SetPosition(composite, partKey, drawInfoIndex, position, false, false);
        }

        /// <summary>
        /// Sets the position of a composite part.
        /// </summary>
        /// <param name="composite">The composite object that this part is in</param>
        /// <param name="partKey">The part of the composite object that needs position modified</param>
        /// <param name="drawInfoIndex">The index of the part that needs position modified</param>
        /// <param name="position">The new position to set</param>
        /// <param name="setXOnly">If set to true, only the x axis position will be modified</param>
        /// <param name="setYOnly">If set to true, only the y axis position will be modified</param>
        public void SetPosition(CompositeType composite, String partKey, int drawInfoIndex, Vector2 position, bool setXOnly, bool setYOnly)
        {
            // First convert the type to a string
            string keyValue = Enum.GetName(typeof(CompositeType), composite);

            // Ensure that the requested data is available
            if (!m_CompositeTextureInfos.ContainsKey(keyValue))
                throw new KeyNotFoundException(string.Format("The composite type {0} was not found in the texture collection", keyValue));
            // drawInfoIndex is passed on without being checked here, unlike in GetDrawInfo.
            if (!m_CompositeTextureInfos[keyValue].ContainsKey(partKey))
                throw new KeyNotFoundException(string.Format("The part key {0} was not found in the composite texture {1}", partKey, keyValue));

            // Set the position of the given part
            m_CompositeTextureInfos[keyValue][partKey].SetPosition(drawInfoIndex, position, setXOnly, setYOnly);
        }

        /// <summary>
        /// Sets the scale and alpha values of a texture composite part that is to be drawn on screen.
        /// </summary>
        /// <param name="composite">The composite object that this part is in</param>
        /// <param name="partKey">The part of the composite object that scale and alpha will be modified</param>
        /// <param name="drawInfoIndex">The index of the part that we want to have scale and alpha modified</param>
        /// <param name="scale">The scale to set</param>
        /// <param name="alpha">The alpha to set</param>
        public void SetScaleAndAlpha(CompositeType composite, String partKey, int drawInfoIndex, Vector2 scale, float alpha)
        {
            // First convert the type to a string
            string keyValue = Enum.GetName(typeof(CompositeType), composite);

            // Ensure that the requested data is available
            if (!m_CompositeTextureInfos.ContainsKey(keyValue))
                throw new KeyNotFoundException(string.Format("The composite type {0} was not found in the texture collection", keyValue));
            // drawInfoIndex is not checked here either.
            if (!m_CompositeTextureInfos[keyValue].ContainsKey(partKey))
                throw new KeyNotFoundException(string.Format("The part key {0} was not found in the composite texture {1}", partKey, keyValue));

            // Set the scale and alpha
            m_CompositeTextureInfos[keyValue][partKey].SetScaleAndAlpha(drawInfoIndex, scale, alpha);
        }

        /// <summary>
        /// Sets the rotation to use when drawing a part.
        /// </summary>
        /// <param name="composite">The composite object that this part is in</param>
        /// <param name="partKey">The part of the composite object that the rotation will be modified for</param>
        /// <param name="drawInfoIndex">The index of the part that needs to have a new position</param>
        /// <param name="rotation">The rotation to set</param>
        public void SetRotation(CompositeType composite, String partKey, int drawInfoIndex, float rotation)
        {
            // First convert the type to a string
            string keyValue = Enum.GetName(typeof(CompositeType), composite);

            // Ensure that the requested data is available
            if (!m_CompositeTextureInfos.ContainsKey(keyValue))
                throw new KeyNotFoundException(string.Format("The composite type {0} was not found in the texture collection", keyValue));
            // drawInfoIndex is not checked here either.
            if (!m_CompositeTextureInfos[keyValue].ContainsKey(partKey))
                throw new KeyNotFoundException(string.Format("The part key {0} was not found in the composite texture {1}", partKey, keyValue));

            // Set the rotation
            m_CompositeTextureInfos[keyValue][partKey].SetRotation(drawInfoIndex, rotation);
        }
        #endregion

        #endregion

        #region Composite updates

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Update(double elapsed)
        {
        }

        #endregion

        #region Draw composites all at once

        /// <summary>
        /// Draws a composite object. Each part is worked out, and orientation detailed
        /// is also worked out at this point. The precise position doesn't matter,
        /// as the batch.Draw call will be configured to draw the position precisely.
        /// So rotation is modified, mirroring etc. It's all controlled by the draw info
        /// files.
        /// </summary>
        /// <param name="composite">The actual composite to draw</param>
        public void DrawComposite(SpriteBatch batch, CompositeType composite)
        {
            // Pass the buck to the other method
            DrawComposite(batch, composite, string.Empty);
        }

        /// <summary>
        /// Draws a composite object. Each part is worked out, and orientation detailed
        /// is also worked out at this point. The precise position doesn't matter,
        /// as the batch.Draw call will be configured to draw the position precisely.
        /// So rotation is modified, mirroring etc. It's all controlled by the draw info
        /// files.
        /// If a section is supplied, then only the elements belonging to that section
        /// will be drawn
        /// </summary>
        /// <param name="composite">The actual composite to draw</param>
        /// <param name="section">The animation section to draw, else all sections are drawn</param>
        public void DrawComposite(SpriteBatch batch, CompositeType composite, string section)
        {
            // First convert the type to a string
            string keyValue = Enum.GetName(typeof(CompositeType), composite);

            // Get the texture this composite object resides on
            Texture2D texture = m_CompositeTextures[keyValue];

            // Loop every part and draw it
            foreach (KeyValuePair<String, CompositeTexturePart> part in m_CompositeTextureInfos[keyValue])
            {
                // Parts are drawn in dictionary enumeration order, which is not guaranteed to
                // match their order in the file.
                CompositeTexturePart currentPart = part.Value;

                // Check that we want to draw this part in the case of 
                // section by section drawing
                if (section == string.Empty || m_Sections[section].Contains(currentPart.Key))
                {
                    // Draw every texture instance with the supplied draw info
                    for (int i = 0; i < currentPart.DrawInfos.Count; i++)
                    {
                        // Current draw information packet
                        CompositeDrawInfo currentInfo = currentPart.DrawInfos[i];

                        // Mirroring, by default assume not mirrored
                        SpriteEffects mirroring = SpriteEffects.None;

                        // Both flags can be set together, giving a 180-degree flip.
                        if (currentInfo.MirrorX == true)
                            mirroring |= SpriteEffects.FlipHorizontally;

                        // Vertical flip uses the same OR so it combines with a horizontal one.
                        if (currentInfo.MirrorY == true)
                            mirroring |= SpriteEffects.FlipVertically;

                        // Colour to use
                        Color alpha = new Color(currentInfo.Alpha, currentInfo.Alpha, currentInfo.Alpha, currentInfo.Alpha);

                        // Add the numbers up to draw the composite
                        batch.Draw(texture, currentInfo.Position, currentPart.DrawRegion, alpha, currentInfo.Rotation, currentPart.HandleOffset, currentInfo.Scale, mirroring, 0.001f);
                    }
                }
            }
        }

        #endregion

        #region Run animations of composites

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void RunAnimation(CompositeType composite, String partKey)
        {
        }

        #endregion

        #region Private variables

        // Reference to the scene that contains this renderer
        private Scene m_ParentScene;

        // All the textures collected
        private Dictionary<string, Texture2D> m_CompositeTextures;

        // Collection of composites, which contain maps of their sub-parts. The key will
        // be the textures name, which will be used to access a dictionary of parts
        // that the composite contains
        private Dictionary<string, Dictionary<string, CompositeTexturePart>> m_CompositeTextureInfos;

        // Parts sub-divided into sections, like Animating only parts, or draw only the ball parts etc,
        // so we can draw sections as needed rather than all the parts all the time
        private Dictionary<string, List<string>> m_Sections;

        #endregion
    }
}
