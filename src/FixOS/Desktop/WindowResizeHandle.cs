/*
 * Resizes the assigned DesktopWindow while this handle is dragged. OnBeginDrag records the pointer
 * in the parent's local space and the starting size. Each OnDrag then adds the total pointer
 * offset to that starting size, so the size is measured from the drag's start rather than built up
 * frame by frame. Both steps do nothing while the window is maximized.
 */
using UnityEngine;using UnityEngine.EventSystems;
namespace FixOS.Desktop{
/// <summary>
/// Уголок изменения размера окна.
/// </summary>
public class WindowResizeHandle:MonoBehaviour,IBeginDragHandler,IDragHandler{
 [SerializeField] private DesktopWindow _window;
 [SerializeField] private bool _horizontal=true;
 [SerializeField] private bool _vertical=true;
 private Vector2 _pointerStart,_sizeStart;
 public void OnBeginDrag(PointerEventData eventData){
  if(_window==null||_window.IsMaximized)return;
  _window.BringToFront();
  RectTransformUtility.ScreenPointToLocalPointInRectangle(_window.Rect.parent as RectTransform,eventData.position,eventData.pressEventCamera,out _pointerStart);
  _sizeStart=_window.Rect.sizeDelta;
 }
 public void OnDrag(PointerEventData eventData){
  if(_window==null||_window.IsMaximized)return;
  RectTransformUtility.ScreenPointToLocalPointInRectangle(_window.Rect.parent as RectTransform,eventData.position,eventData.pressEventCamera,out var pointer);
  var delta=pointer-_pointerStart;
  // The y offset is negated so that dragging downward enlarges the window, and a disabled axis
  // keeps its starting size. For example, start size (400,300) and pointer offset (30,-20) give
  // ResizeTo(430,320).
  _window.ResizeTo(_sizeStart+new Vector2(_horizontal?delta.x:0,_vertical?-delta.y:0));
 }
}}
