/*
 * Three mask editing modes: Select, VertexEdit and Polygon.
 */
using System.Windows;

namespace DraviDor.ViewModel.Pages
{
    public enum MaskEditMode { Select, VertexEdit, Polygon }
}
