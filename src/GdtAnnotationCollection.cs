/*
 * Event data for changes to a GdtAnnotationCollection. The action enum distinguishes an added
 * annotation, a removed one and a clear. The args class bundles that action with an index and the
 * annotation. The delegate and the IDispatch interface let .NET and COM listeners receive the
 * sending collection along with these args.
 */
using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;
namespace MidaVex.GdtAnalysisSupport
{
  //Helper enum for communicating what actually occured with the sender
  [Guid("654D36E9-4EFC-44F9-AC24-447CFA0A327A")]
  public enum AnnotationCollectionChangedAction 
  {
    AnnotationAdded,
    AnnotationRemoved,
    AnnotationsCleared
  }

  //Helper class for communicating what occured with the sender
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public partial class AnnotationCollectionChangedEventArgs : EventArgs
  {
    #region Construction/Destruction

    /// <summary>
    /// Copies the three arguments into their properties unchecked, so the index is kept as given
    /// and the annotation may be null.
    /// </summary>
    public AnnotationCollectionChangedEventArgs(AnnotationCollectionChangedAction methodname, int idx, GdtAnnotation anno)
    {
      Method = methodname;
      Index = idx;
      Annotation = anno;
    }

    #endregion // Construction/Destruction

    #region Public Properties

    public AnnotationCollectionChangedAction Method
    {
      get
      {
        return _Method;
      }
      set
      {
        _Method = value;
      }
    }

    public int Index
    {
      get
      {
        return _Index;
      }
      set
      {
        _Index = value;
      }
    }

    public GdtAnnotation Annotation
    {
      get
      {
        return _Annotation;
      }
      set
      {
        _Annotation = value;
      }
    }

    #endregion

    #region Private Member Variables

    private AnnotationCollectionChangedAction _Method;
    private int _Index;
    private GdtAnnotation _Annotation;
    #endregion
  }

  //Helper delegate for writing events
  [Guid("54E4FDA1-D674-4DC0-B493-4B5C99E1D258")]
  public delegate void AnnotationCollectionChangedDelegate(GdtAnnotationCollection sender, AnnotationCollectionChangedEventArgs e);


  /// <summary>
  /// Declared dispatch-only so that late-binding COM clients can implement the handler; the Guid
  /// fixes its identity for registration.
  /// </summary>
  [Guid("786A7637-EBD4-4DF0-BC88-6BC9BA28F3B8")]
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IAnnotationCollectionChangedEvents
  {
    void OnAnnotationCollectionChanged  (GdtAnnotationCollection sender, AnnotationCollectionChangedEventArgs e);
  }
}
