/*
 * Lists three mask editing modes: Select, VertexEdit and Polygon.
 */
namespace ICanAnimate2.ViewModel.Pages
{
    public enum MaskEditMode
    {
        Select, VertexEdit, Polygon
    }
}
