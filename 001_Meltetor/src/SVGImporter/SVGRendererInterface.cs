/*
 * Renderer contract for an SVG asset, with a hook called before rendering that receives layers,
 * the asset and a flag, plus a modifier list; a shape contract exposes its paths.
 */
using System;
using System.Collections.Generic;

namespace SVGImporter
{
    public interface ISVGRenderer
    {
        Action<SVGLayer[],SVGAsset,bool> OnPrepareForRendering { get; set;}

        void UpdateRenderer ();
        SVGAsset vectorGraphics { get; }
        int lastFrameChanged { get; }
        void AddModifier(ISVGModify modifier);
        void RemoveModifier(ISVGModify modifier);
        List<ISVGModify> modifiers { get; }
    }

    public interface ISVGShape
    {
        SVGPath[] shape {get;}
    }
}
