/*
 * Tool or navigation mode the editor is in, from selection and transform tools to annotations,
 * camera navigation and outline drawing, with explicit values 0 to 13.
 */
namespace Meltetor.UI.Interface
{    
    public enum EditMode
    {
        SelectTool = 0,
        Move = 1,
        Rotate = 2,
        Scale = 3,
        PutToScale = 4,
        Align = 5,
        Space = 6,
        AddAnnotation = 7,
        AddRuler = 8,
        Orbit = 9,        
        Pan = 10,
        Zoom = 11,
        Walk = 12,
        /// <summary>
        /// indicates that it is in draw 
        /// </summary>
        DrawOutline = 13
    }
}
