/*
 * Event data for changes to a GdtFeatureCollection. The action enum says whether a feature was
 * added, removed or all were cleared. The args class carries that action with an index and the
 * feature. The delegate and the dispatch interface give .NET and COM listeners a handler that
 * receives the sending collection together with these args.
 */
using System;
using System.Runtime.InteropServices;
using MidaVex.GdtAnalysis;
namespace MidaVex.GdtAnalysisSupport
{
  //Helper enum for communicating what actually occured with the sender
  [Guid("717B0B31-DEF2-4DBC-AC3F-02C05A5233E9")]
  public enum FeatureCollectionChangedAction 
  {
    FeatureAdded,
    FeatureRemoved,
    FeaturesCleared
  }

  [ComVisible(true)]
  [ClassInterface(ClassInterfaceType.None)]
  public partial class FeatureCollectionChangedEventArgs : EventArgs
  {
    #region Construction/Destruction

    /// <summary>
    /// Sets all three properties through their setters without validation, so the index and the
    /// feature are stored exactly as passed, including a null feature.
    /// </summary>
    public FeatureCollectionChangedEventArgs(FeatureCollectionChangedAction methodname, int idx, GdtFeature featureAdded)
    {
      Method = methodname;
      Index = idx;
      Feature = featureAdded;
    }

    #endregion // Construction/Destruction

    #region Public Properties

    public FeatureCollectionChangedAction Method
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

    private FeatureCollectionChangedAction _Method;
    private int _Index;
    private GdtFeature _Feature;
    #endregion
  }

  //Helper delegate for writing events
  [Guid("7396451A-A41B-4BE8-B11B-FBB373CFD4B3")]
  public delegate void FeatureCollectionChangedDelegate(GdtFeatureCollection sender, FeatureCollectionChangedEventArgs e);


  /// <summary>
  /// InterfaceIsIDispatch exposes the handler to COM as a late-bound dispatch interface, and the
  /// fixed Guid keeps its COM identity stable across builds.
  /// </summary>
  [Guid("368ABA53-D800-43B1-B8DC-72E3A385A2CE")]
  [ComVisible(true)]
  [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IFeatureCollectionChangedEvents
  {
    void OnFeatureCollectionChanged( GdtFeatureCollection sender, FeatureCollectionChangedEventArgs e);
  }
}
