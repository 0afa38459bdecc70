/*
 * Commands the UI can trigger: camera views, undo and redo, grouping, visibility and freezing,
 * composites, saving and several export formats. Members have no explicit values, so they number
 * from zero in declaration order.
 */
namespace Meltetor.UI.Interface
{   
    public enum ActionName
    {
        ViewPerspective,
        ViewFront,
        ViewBack,
        ViewLeft,
        ViewRight,
        ViewTop,
        Undo,
        Redo,
        AddOutlineTemplate0,
        Delete,
        DeleteOnlyParent,
        Group,
        UnGroup,
        HideSelected,
        HideUnselected,
        UnhideAll,
        Freeze,
        UnfreezeAll,
        CompositeSave,
        CompositeBreak,
        RotateAxis,
        SnapShot,
        Export3D,
        CreateFloorPlan,
        ImportItems,
        LoadAllContent,
        Save,
        Copy,
        Archive,
        Validation,
        ExportPDF,
        ExportXLS,
        ExportPNG,
        BluePrintExport,
        Settings
    }
}
