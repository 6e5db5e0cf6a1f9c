// ReSharper disable once CheckNamespace
namespace FbxReadNet
{
    /// <summary>
    /// Values are numbered from zero in declaration order. FbxNode casts the native attribute type
    /// straight to this enum, so eMesh is 4.
    /// </summary>
    enum FbxNodeType
    {
        eUnknown,
        eNull,
        eMarker,
        eSkeleton,
        eMesh,
        eNurbs,
        ePatch,
        eCamera,
        eCameraStereo,
        eCameraSwitcher,
        eLight,
        eOpticalReference,
        eOpticalMarker,
        eNurbsCurve,
        eTrimNurbsSurface,
        eBoundary,
        eNurbsSurface,
        eShape,
        eLODGroup,
        eSubDiv,
        eCachedEffect,
        eLine,
    }
}
