/*
 * SVG element contracts: a drawable receives its transform list before Render, and an element
 * exposes attributes, paint, matrix and path and clip-path point lists.
 */
using System.Collections.Generic;
using SVGImporter.Document;

namespace SVGImporter.Rendering
{
    public interface ISVGDrawable
    {
        void BeforeRender(SVGTransformList transformList);
        void Render();
    }

    public interface ISVGElement
    {
        AttributeList attrList { get;}
        SVGPaintable paintable { get;}
        SVGMatrix transformMatrix { get;}
        List<List<UnityEngine.Vector2>> GetPath();
        List<List<UnityEngine.Vector2>> GetClipPath();
    }
}
