/*
 * Contract for composite objects exposing part data keyed by string and as a list, plus an
 * alternate-texture flag.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace IonBall.Engine
{
	public interface IComposite
	{
		Dictionary<string, CompositeObjectPartData> PartDatas { get; }
		List<CompositeObjectPartData> PartDatasList { get; }

		bool UseAltTexture { get; }
    }
}
