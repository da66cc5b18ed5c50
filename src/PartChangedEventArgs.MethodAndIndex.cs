/*
 * Event data for changes to a GdtPart. The action enum covers annotation and feature additions,
 * removals and clears, as well as name, comment and part tolerance changes. The args class carries
 * the action, an index and the affected annotation or feature. The delegate and the dispatch
 * interface give .NET and COM handlers the sending part together with these args.
 */
using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;
namespace MidaVex.GdtAnalysisSupport
{
  //Helper enum for communicating what actually occured with the sender
  [Guid("05D95715-C72C-421C-B399-7234DE4F428E")]
  public enum PartChangedAction
  {
    AnnotationAdded,
    AnnotationRemoved,
    AnnotationCleared,
    FeatureAdded,
    FeatureRemoved,
    FeatureCleared,
    NamedChange,
    CommentChange,
    PartToleranceChange
  }

  //Helper class for communicating what occured with the sender
  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public partial class PartChangedEventArgs : EventArgs
  {
    #region Construction/Destruction


    /// <summary>
    /// Fills only Annotation, so Feature keeps its default null; handlers must check which of the
    /// two is set.
    /// </summary>
    public PartChangedEventArgs(PartChangedAction methodname, int index, GdtAnnotation obj)
    {
      Method = methodname;
      Index = index;
      Annotation = obj;
    }

    /// <summary>
    /// Counterpart that fills only Feature and leaves Annotation null.
    /// </summary>
    public PartChangedEventArgs(PartChangedAction methodname, int index, GdtFeature obj)
    {
      Method = methodname;
      Index = index;
      Feature = obj;
    }

    #endregion // Construction/Destruction

    #region Public Properties

    public PartChangedAction Method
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

    public GdtFeature Feature
    {
      get
      {
        return _Feature;
      }
      set
      {
        _Feature = value;
      }
    }


    #endregion

    #region Private Member Variables

    private PartChangedAction _Method;
    private int _Index;
    private GdtAnnotation _Annotation;
    private GdtFeature _Feature;

    #endregion
  }

  //Helper delegate for writing events
  [Guid("D702B96A-AEA0-46BA-AF0F-F8B1519E12B5")]
  public delegate void PartChangedDelegate(GdtPart sender, PartChangedEventArgs e);


  /// <summary>
  /// Dispatch-only, so late-bound COM clients can implement the handler; the Guid keeps its COM
  /// identity fixed.
  /// </summary>
  [Guid("BA9878B4-E40F-4397-9421-C32BBE504BE4")]
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IPartChangedEvents
  {
    void OnPartChanged  (GdtPart sender, PartChangedEventArgs e);
  }


}
