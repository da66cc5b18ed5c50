using System;
using System.Collections;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
	/// <summary>
	/// The GdtPart class is just about the whole thing.  This is the main class
	/// where the features are added and the annotations are added.  It also contains
	/// all other information that is relative to a part being analyzed.  Once a part
	/// gets its features and annotations added to it, it is the structure that is
	/// used to determine size, orientation, and location of features in space, verify
	/// the annotations applied to them, and evaluate everything based on requirements.
	/// </summary>
	[System.Runtime.InteropServices.ComSourceInterfaces(typeof(IPartChangedEvents))]
	[System.Runtime.InteropServices.GuidAttribute("639678C2-9B53-47FD-8906-6A68CC82DB27")]
	public class GdtPart : GdtAnalysis.IGdtPersistance, ICloneable
	{
		static int _version = 1; // version number, change if this structure ever changes for persistance reasons

		public event PartChangedDelegate OnPartChanged; // change notification event
		private string _name = ""; // part name
		private string _comment = ""; // part comment

		private GdtFeatureCollection _features; // collection of features associated with this part
		private GdtAnnotationCollection _annotations; // collection of annotations applied to the features of this part
		private GdtPart _rollBackPart; // allows for the part state to be rolled backed
		private GdtAnalysis.GdtAnnotation _partTolerance; // tolerance that is applied to all of its features
		private GdtAnalysis.GdtBlockTolerances _blockTolerances = new GdtAnalysis.GdtBlockTolerances(); // tolerances that are applied accordingly
		private GdtAnalysis.GdtSimultaneousAnalysis _partSimultaneous = new GdtAnalysis.GdtSimultaneousAnalysis(); // collection of annotations that are solved simultaneously
		private GdtAnnotationCollection _simultanousAnnotations; // collection of annotations that are solved simultaneously

		/// <summary>
		/// constructor
		/// </summary>
		public GdtPart()
		{
			_features = new GdtFeatureCollection();
			_features.OnFeatureCollectionChanged += new FeatureCollectionChangedDelegate(OnFeatureCollectionChanged);
			_annotations = new GdtAnnotationCollection();
			_annotations.OnAnnotationCollectionChanged += new AnnotationCollectionChangedDelegate(OnAnnotationCollectionChanged);
			_simultanousAnnotations = new GdtAnnotationCollection();
			_simultanousAnnotations.OnAnnotationCollectionChanged += new AnnotationCollectionChangedDelegate(SimultanousAnnotations_OnAnnotationCollectionChanged);
		}

		/// <summary>
		/// destructor
		/// </summary>
		~GdtPart()
		{
			Close();
		}

		public static void ReleaseGdtObject(GdtObject obj)
		{
			// make sure the marshalling for this interface reference is properly released
			IntPtr ptr = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(obj);
			// After the first Release, a second Release is made only if the count is still above
			// zero. GetIUnknownForObject adds a reference of its own, so the first Release cancels
			// that one.
			int result = System.Runtime.InteropServices.Marshal.Release(ptr);
			if (result > 0)
			{
				result = System.Runtime.InteropServices.Marshal.Release(ptr);
			}
		}
		
		/// <summary>
		/// Get/Set - part name property
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}

			set
			{
				_name = value;
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.NamedChange, null)); 
			}
		}

		/// <summary>
		/// Get - collection of features property
		/// </summary>
		public GdtFeatureCollection Features
		{
			get
			{
				return _features;
			}
		}

		/// <summary>
		/// Get - collection of annotations property
		/// </summary>
		public GdtAnnotationCollection Annotations
		{
			get
			{
				return _annotations;
			}
		}

		/// <summary>
		/// Get - collection of annotations that are to be solved together
		/// </summary>
		public GdtAnnotationCollection SolveSimultaneously
		{
			get
			{
				return _simultanousAnnotations;
			}
		}

		/// <summary>
		/// Get/Set - part comment property
		/// </summary>
		public string Comment
		{
			get
			{
				return _comment;
			}

			set
			{
				_comment = value;
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.CommentChange, null));
			}
		}

		/// <summary>
		/// Get/Set - part level tolerance property (all tolerances in this part are subject to this tolerance too)
		/// </summary>
		public GdtAnnotation PartTolerance 
		{
			get
			{
				return _partTolerance;
			}

			set
			{
				_partTolerance = value;
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.PartToleranceChange, null));
			}
		}

		/// <summary>
		/// Get - block tolerances applied to the dimension tolerances of this part.
		/// </summary>
		public GdtAnalysis.GdtBlockTolerances BlockTolerances
		{
			get
			{
				return _blockTolerances;
			}
		}

		/// <summary>
		/// method to generate a name for an annotation
		/// </summary>
		/// <param name="anno">annotation to have a name generated</param>
		public void NameGenerator(GdtAnnotation anno)
		{
			int count = 1;
			// The name suffix starts at 1 and counts up until a name is unused. For example, if
			// "Flatness1" and "Flatness2" exist, the result is "Flatness3". The name is only
			// assigned here; the annotation is not added to the part.
			while (_annotations[anno.ToString() + count.ToString()] != null)
			{
				count++;
			}
			anno.Name = anno.ToString() + count.ToString();
		}

		/// <summary>
		/// method to generate a name for an feature
		/// </summary>
		/// <param name="feat">feature to have a name generated</param>
		public void NameGenerator(GdtFeature feat)
		{
			int count = 1;
			// This uses the same numbering scheme as for annotations, checked against the part's
			// features by name.
			while (_features[feat.ToString() + count.ToString()] != null)
			{
				count++;
			}
			feat.Name = feat.ToString() + count.ToString();
		}

		/// <summary>
		/// method to clear all annotations for this part
		/// </summary>
		public void ClearAnnotations()
		{
			// make sure the marshalling for this interface reference is properly released
			for (int ii = 0; ii < _annotations.Count; ii++)
			{
				// Each annotation drops its feature links and is taken out of the simultaneous
				// solve set before its COM reference is released.
				_annotations[ii].ReleaseFeatureReferences();
				AnnotationRemovedFromPart(_annotations[ii]);
				ReleaseGdtObject(_annotations[ii]);
			}

			_annotations.Clear();
		}

		/// <summary>
		/// method to remove a feature from this part
		/// </summary>
		/// <param name="feat">feature to remove from this part</param>
		/// <returns>true if successful</returns>
		public bool RemoveFeature(GdtFeature feat)
		{
			if (_features.Contains(feat)) _features.Remove(feat);
			// References are released even when the feature was not in this part. The method
			// always returns true.
			feat.ReleaseFeatureReferences();
			ReleaseGdtObject(feat);

			return true;
		}

		/// <summary>
		/// method to remove a annotation from this part
		/// </summary>
		/// <param name="anno">annotation to remove from this part</param>
		/// <returns>true if successful</returns>
		public bool RemoveAnnotation(GdtAnnotation anno)
		{
			// The solve-set cleanup runs before Remove, and Remove's change event runs the same
			// cleanup again. Running it twice does nothing more, because the cleanup only deletes
			// entries that are present.
			anno.ReleaseFeatureReferences();
			AnnotationRemovedFromPart(anno);
			if (_annotations.Contains(anno)) _annotations.Remove(anno);
            ReleaseGdtObject(anno);
            return true;
		}

		/// <summary>
		/// Writes the GDT part to the XML file specified
		/// </summary>
		/// <param name="file">XML file to write</param>
		/// <returns>true if the part was written</returns>
		public bool WriteXml(string file)
		{
			bool written = false;
			if (this != null)
			{
				XmlTextWriter sw = null;
				try
				{
					sw = new XmlTextWriter(file, Encoding.Unicode);
					sw.Formatting = Formatting.Indented;

					GdtXmlPersistance persist = new GdtXmlPersistance();
					IGdtPersistance per = this as IGdtPersistance;

					sw.WriteStartDocument(true);
					written = persist.GdtXmlSerialize(sw, per);
					sw.Close();
				}
				catch
				{
					written = false;
				}
				finally
				{
					if (sw != null) sw.Close();
				}
			}
			return written;
		}

		/// <summary>
		/// Reads in and re-creates a GDT part from the XML file specified
		/// </summary>
		/// <param name="file">XML file to read</param>
		/// <returns>true if the part was read</returns>
		public bool ReadXml(string file)
		{
			bool read = false;
			// Existing contents are cleared before loading. If reading fails, the part is left
			// empty and false is returned.
			ClearAnnotations();
			Features.Clear();
			XmlTextReader sr = null;
			try
			{
				sr = new XmlTextReader(file);
				sr.WhitespaceHandling = WhitespaceHandling.None;
				// Setting the resolver to null stops external entities from being fetched while
				// reading.
				sr.XmlResolver = null;

				IGdtPersistance per = this as IGdtPersistance;

				if (per != null)
				{
					GdtXmlPersistance persist = new GdtXmlPersistance();

					sr.IsStartElement();
					GdtPart doc = persist.GdtXmlDeSerialize(sr) as GdtPart;

					// The collections are taken over from the loaded part, so this part's change
					// handlers are not attached to the new collections. PartTolerance and the
					// simultaneous set are not loaded.
					_features = doc.Features;
					_annotations = doc.Annotations;
					_comment = doc.Comment;
					_name = doc.Name;

					_blockTolerances = doc.BlockTolerances;
					// The loaded part's collections now belong to this part: its finalizer must
					// not close them.
					GC.SuppressFinalize(doc);
					read = true;
				}
				sr.Close();
			}
			catch
			{
			}
			finally
			{
				if (sr != null) sr.Close();
			}
			return read;
		}

		/// <summary>
		/// internal method used to propigate changes in the feature list to the next level
		/// </summary>
		/// <param name="sender">object that is sending event</param>
		/// <param name="e">additional event arguments</param>
		private void OnFeatureCollectionChanged(GdtFeatureCollection sender, FeatureCollectionChangedEventArgs e)
		{
			if (e.Action == FeatureCollectionChangedAction.FeatureAdded)
			{
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.FeatureAdded, e.ChangedFeature));
			}
			else if (e.Action == FeatureCollectionChangedAction.FeatureRemoved)
			{
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.FeatureRemoved, e.ChangedFeature));
			}
			else if (e.Action == FeatureCollectionChangedAction.FeaturesCleared)
			{
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.FeatureCleared, e.ChangedFeature));
			}
		}

		/// <summary>
		/// internal method used to propigate changes in the annotation list to the next level
		/// </summary>
		/// <param name="sender">object that is sending event</param>
		/// <param name="e">additional event arguments</param>
		private void OnAnnotationCollectionChanged(GdtAnnotationCollection sender, AnnotationCollectionChangedEventArgs e)
		{
			if (e.Action == AnnotationCollectionChangedAction.AnnotationAdded)
			{
				// if the annotation is a dimension tolerance
				if (e.ChangedAnnotation is GdtDimensionTolerance)
				{
					// associate the block tolerances just with this tolerance
					GdtDimensionTolerance dim = e.ChangedAnnotation as GdtDimensionTolerance;
					// Every dimension tolerance added to the part shares this part's single block
					// tolerance object rather than having its own copy.
					dim.BlockTolerances = _blockTolerances;
				}

				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.AnnotationAdded, e.ChangedAnnotation));
			}
			else if (e.Action == AnnotationCollectionChangedAction.AnnotationRemoved)
			{
				// if the annotation is a dimension tolerance
				if (e.ChangedAnnotation is GdtDimensionTolerance)
				{
					// detach the block tolerances from this tolerance
					GdtDimensionTolerance dim = e.ChangedAnnotation as GdtDimensionTolerance;
					dim.BlockTolerances = null;
				}

				// An annotation removed from the part also leaves the simultaneous solve set, so
				// the solver never holds an annotation the part no longer owns.
				AnnotationRemovedFromPart(e.ChangedAnnotation);

				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.AnnotationRemoved, e.ChangedAnnotation));
			}
			else if (e.Action == AnnotationCollectionChangedAction.AnnotationsCleared)
			{
				if (OnPartChanged != null) OnPartChanged(this, new PartChangedEventArgs(PartChangedAction.AnnotationCleared, e.ChangedAnnotation));
			}
		}

		private void AnnotationRemovedFromPart(GdtAnnotation anno)
		{
			GdtAnalysis.GdtObjectCollection solve = _partSimultaneous.GetTolerances();
			int index = solve.IndexOf(anno);

			// Every occurrence is removed, because the same annotation may have been added to the
			// solve set more than once.
			while (index >= 0)
			{
				 solve.RemoveAt(index);
				 index = solve.IndexOf(anno);
			}
			_partSimultaneous.SetTolerances(solve);
		}

		private void SimultanousAnnotations_OnAnnotationCollectionChanged(GdtAnnotationCollection sender, AnnotationCollectionChangedEventArgs e)
		{
			if (e.Action == AnnotationCollectionChangedAction.AnnotationAdded)
			{
				// The solver list is read out, changed and written back as a whole, so a change
				// has no effect until SetTolerances runs.
				GdtAnalysis.GdtObjectCollection solve = _partSimultaneous.GetTolerances();
				solve.Add(e.ChangedAnnotation);
				_partSimultaneous.SetTolerances(solve);
			}
			else if (e.Action == AnnotationCollectionChangedAction.AnnotationRemoved)
			{
				AnnotationRemovedFromPart(e.ChangedAnnotation);
			}
			else if (e.Action == AnnotationCollectionChangedAction.AnnotationsCleared)
			{
				_partSimultaneous.SetTolerances(new GdtAnalysis.GdtObjectCollection());
			}
		}

		/// <summary>
		/// method to create a median model from the current part
		/// </summary>
		/// <returns>new median part created (null on failure)</returns>
		public GdtPart CreateMedianModel()
		{
			GdtMedianPart median = new GdtMedianPart();

			median.Part = this;

			return median.CreateMedianModel();
		}

		/// <summary>
		/// method to get the version number for this GDT Part
		/// </summary>
		/// <returns>version number of this part</returns>
		public int GetVersion()
		{
			return _version;
		}

		/// <summary>
		/// method to get the strings to be persisted
		/// </summary>
		/// <returns>collection of string data</returns>
		public GdtPersistancePairCollection GetStrings()
		{
			GdtPersistancePairCollection strList = new GdtPersistancePairCollection();
			strList.Add(new GdtPersistancePair("Name", _name));
			strList.Add(new GdtPersistancePair("Comment", _comment));
			return strList;
		}

		/// <summary>
		/// method to get the integers to be persisted
		/// </summary>
		/// <returns>collection of integer data</returns>
		public GdtPersistancePairCollection GetIntegers()
		{
			return null;
		}

		/// <summary>
		/// method to get the doubles to be persisted
		/// </summary>
		/// <returns>collection of double floating point data</returns>
		public GdtPersistancePairCollection GetDoubles()
		{
			return null;
		}

		/// <summary>
		/// method to get the features to be persisted
		/// </summary>
		/// <returns>collection of features</returns>
		public GdtPersistancePairCollection GetFeatures()
		{
			GdtPersistancePairCollection featList = ReferencedFeatures(null);
			return featList;
		}

		/// <summary>
		/// method to get the annotations to be persisted
		/// </summary>
		/// <returns>collection of annotations</returns>
		public GdtPersistancePairCollection GetAnnotations()
		{
			GdtPersistancePairCollection annoList = ReferencedAnnotations(null);
			return annoList;
		}

		/// <summary>
		/// method to get the referenced related object list being persisted
		/// </summary>
		/// <returns>collection of related objects</returns>
		public GdtPersistancePairCollection GetRelatedObjects()
		{
			GdtPersistancePairCollection relList = new GdtPersistancePairCollection();
			relList.Add(new GdtPersistancePair("BlockTolerances", _blockTolerances));
			return relList;
		}

		/// <summary>
		/// method to get the list of features that are referenced in this part
		/// </summary>
		/// <param name="current">current list of features</param>
		/// <returns>current updated list of features</returns>
		public GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection current)
		{
			GdtPersistancePairCollection patchList = current;

			if (patchList == null) patchList = new GdtPersistancePairCollection();

			for (int ii = 0; ii < _features.Count; ii++)
			{
				IGdtPersistance persist = _features[ii] as IGdtPersistance;
                
				if (persist != null) patchList = persist.ReferencedFeatures(patchList);
				// A feature is keyed by its COM IUnknown pointer value, written as text. The
				// features it refers to are listed ahead of it.
				IntPtr unknown = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(_features[ii]);
				System.Runtime.InteropServices.Marshal.Release(unknown);
				patchList.Add(new GdtPersistancePair(unknown.ToString(), _features[ii]));
			}
			for (int ii = 0; ii < _annotations.Count; ii++)
			{
				IGdtPersistance persist = _annotations[ii] as IGdtPersistance;

				// Features reached only through annotations are listed without a key pair of their
				// own here.
				if (persist != null) patchList = persist.ReferencedFeatures(patchList);
			}
			return patchList;
		}

		/// <summary>
		/// method to get the list of annotations that are referenced in this part
		/// </summary>
		/// <param name="current">current list of annotations</param>
		/// <returns>current updated list of annotations</returns>
		public GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current)
		{
			GdtPersistancePairCollection patchList = current;

			if (patchList == null) patchList = new GdtPersistancePairCollection();

			for (int ii = 0; ii < _annotations.Count; ii++)
			{
				IGdtPersistance persist = _annotations[ii] as IGdtPersistance;

				if (persist != null) patchList = persist.ReferencedAnnotations(patchList);
				IntPtr unknown = System.Runtime.InteropServices.Marshal.GetIUnknownForObject(_annotations[ii]);
				System.Runtime.InteropServices.Marshal.Release(unknown);
				patchList.Add(new GdtPersistancePair(unknown.ToString(), _annotations[ii]));
			}
			return patchList;
		}

		/// <summary>
		/// method to load previously persisted data into this object
		/// </summary>
		/// <param name="version">version number of persisted data</param>
		/// <param name="strings">string collection of data</param>
		/// <param name="integers">integer collection of data</param>
		/// <param name="doubles">floating point collection of data</param>
		/// <param name="features">features collection of data</param>
		/// <param name="annotations">annotation collection of data</param>
		/// <param name="relatedobjects">collection of referenced related objects</param>
		/// <returns>true on success</returns>
		public bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings, 
									GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects)
		{
			// Only data saved with the exact current version loads. Any other version throws an
			// exception.
			if (version != _version) throw new Exception("Invalid persistance version in GdtPart");

			int loadCount = 0;
			// The scan stops once both Name and Comment are found. Each assignment goes through
			// the property and raises a change event.
			for (int ii = 0; loadCount < 2 && strings != null && ii < strings.Count; ii++)
			{
				GdtPersistancePair pair = strings[ii];
				if (pair.Name.CompareTo("Name") == 0)
				{
					loadCount++;
					Name = (string)pair.NamedObject;
				}
				else if (pair.Name.CompareTo("Comment") == 0)
				{
					loadCount++;
					Comment = (string)pair.NamedObject;
				}
			}

			for (int ii = 0; features != null && ii < features.Count; ii++)
			{
				GdtPersistancePair pair = features[ii];
				if (pair != null)
				{
					GdtFeature feat = pair.NamedObject as GdtFeature;
					if (feat != null)
						_features.Add(feat);
				}
			}
			
			for (int ii = 0; annotations != null && ii < annotations.Count; ii++)
			{
				GdtPersistancePair pair = annotations[ii];
				if (pair != null)
				{
					GdtAnnotation anno = pair.NamedObject as GdtAnnotation;
					if (anno != null)
						_annotations.Add(anno);
				}
			}

			loadCount = 0;
			// Only the first BlockTolerances entry found is used. Dimension tolerances that were
			// added earlier are then pointed at it, because their add event attached the old block
			// object.
			for (int ii = 0; loadCount < 1 && relatedobjects != null && ii < relatedobjects.Count; ii++)
			{
				GdtPersistancePair pair = relatedobjects[ii];
				if (pair.Name.CompareTo("BlockTolerances") == 0)
				{
					GdtAnalysis.GdtBlockTolerances block = pair.NamedObject as GdtAnalysis.GdtBlockTolerances;
					if (block != null)
					{
						_blockTolerances = block;

						// go through the existing dimension tolerances and assign the block tolerances
						for (int jj = 0; jj < _annotations.Count;jj++)
						{
							if (_annotations[jj] is GdtDimensionTolerance)
							{
								GdtDimensionTolerance dim = _annotations[jj] as GdtDimensionTolerance;
								dim.BlockTolerances = _blockTolerances;
							}
						}

					}
				}
			}

			return true;
		}

		/// <summary>
		/// method to create a copy of this GDT Part
		/// </summary>
		/// <returns>copied GDT Part</returns>
		public object Clone()
		{
			GdtPart part = new GdtPart();

			// call the copy method
			CopyTo(this, part);
			return part;
		}

		/// <summary>
		/// private method to copy part data from one to another
		/// </summary>
		/// <param name="fromPart">from part to copy data from</param>
		/// <param name="toPart">to part to copy data into</param>
		/// <returns>true if successful</returns>
		static private bool CopyTo(GdtPart fromPart, GdtPart toPart)
		{
			bool ok = true;
			GdtFeatureCollection partFeatures = new GdtFeatureCollection();
            
			// make a local list of all the features that need to be copied
			fromPart.Features.CopyTo(partFeatures, 0);
			// Only the first numToCopy entries are the part's own features. Extra features pulled
			// in through annotation references are appended after them and are dropped again at
			// the end, so this count must be taken before those appends.
			int numToCopy = partFeatures.Count;

			// add all features referenced by annotations to the list
			// more items may be added to the end of the list in this step
			// so we need to note the number that needs to be copied
			// before doing this
			for (int ii = 0; ii < fromPart.Annotations.Count; ii++)
			{
				GdtPersistancePairCollection feats = fromPart.Annotations[ii].ReferencedFeatures(new GdtPersistancePairCollection());
				foreach (GdtPersistancePair pair in feats)
				{
					if (!partFeatures.Contains(pair.NamedObject as GdtFeature))
					{
						partFeatures.Add(pair.NamedObject as GdtFeature);
					}
				}
			}

			// go through additional features and make sure they don't have references to additional features
			for (int ii = 0; ii < partFeatures.Count; ii++)
			{
				GdtPersistancePairCollection feats = partFeatures[ii].ReferencedFeatures(new GdtPersistancePairCollection());
				foreach(GdtPersistancePair pair in feats)
				{
					if (!partFeatures.Contains(pair.NamedObject as GdtFeature))
					{
						partFeatures.Add(pair.NamedObject as GdtFeature);
					}
				}
			}

			// copy strings
			toPart.Comment = fromPart.Comment;
			toPart.Name = fromPart.Name;


			// copy block tolerance data
			fromPart.BlockTolerances.CopyTo(toPart.BlockTolerances);

			// create new instances of COM objects and put into the new part
			for (int ii = 0; ii < partFeatures.Count; ii++)
			{
				// Shells are created in the same order as partFeatures, so index i in partFeatures
				// maps to toPart.Features[i]. Every reference fix below depends on that index
				// match.
				toPart.Features.Add(Activator.CreateInstance(partFeatures[ii].GetType()) as GdtFeature);
			}

			for (int ii = 0; ii < fromPart.Annotations.Count; ii++)
			{
				// Annotation shells follow the order of fromPart.Annotations, so an IndexOf on the
				// source list gives the matching target annotation.
				toPart.Annotations.Add(Activator.CreateInstance(fromPart.Annotations[ii].GetType()) as GdtAnnotation);
			}

			// start fixing all the relationships between the COM objects
			for (int ii = 0; ok && ii < toPart.Features.Count; ii++)
			{
				IGdtPersistance persist = partFeatures[ii]; // from part
				if (persist != null)
				{
					int vers = persist.GetVersion();
					GdtPersistancePairCollection strings = persist.GetStrings();
					GdtPersistancePairCollection integers = persist.GetIntegers();
					GdtPersistancePairCollection doubles = persist.GetDoubles();
					GdtPersistancePairCollection features = persist.GetFeatures();
					GdtPersistancePairCollection annotations = persist.GetAnnotations();
					GdtPersistancePairCollection related = persist.GetRelatedObjects();

					//fix any references to features
					for (int jj = 0; ok && jj < features.Count; jj++)
					{
						int index = partFeatures.IndexOf(features[jj].NamedObject as GdtFeature);
						if (index >= 0)
						{
							features[jj].NamedObject = toPart.Features[index];
						}
						else
						{
							ok = false;
						}
					}

					// fix any references to annotations
					for (int jj = 0; ok && jj < annotations.Count; jj++)
					{
						int index = fromPart.Annotations.IndexOf(annotations[jj].NamedObject as GdtAnnotation);
						if (index >= 0)
						{
							annotations[jj].NamedObject = toPart.Annotations[index];
						}
						else
						{
							ok = false;
						}
					}

					// fix any referened related objects
					for (int jj = 0; ok && jj < related.Count; jj++)
					{
						ok = RecursiveFix(fromPart, toPart, partFeatures, related[jj].NamedObject as IGdtPersistance);
					}

					if (ok)
					{
						// reverse the persistance to load the object in its new location
						IGdtPersistance final = toPart.Features[ii];
						final.LoadObject(vers, integers, doubles, strings, features, annotations, related);

						// Boundary points of a simple plane are not carried through LoadObject
						// here, so they are copied straight across after the load.
						if (persist is GdtSimplePlane && final is GdtSimplePlane)
						{
							GdtSimplePlane source = persist as GdtSimplePlane;
							GdtSimplePlane target = final as GdtSimplePlane;
							target.SetBoundaryPoints(source.GetBoundaryPoints(), false);
						}
					}
				}
			}
			for (int ii = 0; ok && ii < toPart.Annotations.Count; ii++)
			{
				IGdtPersistance persist = fromPart.Annotations[ii]; // from part
				if (persist != null)
				{
					int vers = persist.GetVersion();
					GdtPersistancePairCollection strings = persist.GetStrings();
					GdtPersistancePairCollection integers = persist.GetIntegers();
					GdtPersistancePairCollection doubles = persist.GetDoubles();
					GdtPersistancePairCollection features = persist.GetFeatures();
					GdtPersistancePairCollection annotations = persist.GetAnnotations();
					GdtPersistancePairCollection related = persist.GetRelatedObjects();

					//fix any references to features
					for (int jj = 0; ok && jj < features.Count; jj++)
					{
						int index = partFeatures.IndexOf(features[jj].NamedObject as GdtFeature);
						if (index >= 0)
						{
							features[jj].NamedObject = toPart.Features[index];
						}
						else
						{
							ok = false;
						}
					}

					// fix any references to annotations
					for (int jj = 0; ok && jj < annotations.Count; jj++)
					{
						int index = fromPart.Annotations.IndexOf(annotations[jj].NamedObject as GdtAnnotation);
						if (index >= 0)
						{
							annotations[jj].NamedObject = toPart.Annotations[index];
						}
						else
						{
							ok = false;
						}
					}

					// fix any referened related objects
					for (int jj = 0; ok && jj < related.Count; jj++)
					{
						ok = RecursiveFix(fromPart, toPart, partFeatures, related[jj].NamedObject as IGdtPersistance);
					}

					if (ok)
					{
						// reverse the persistance to load the object in its new location
						IGdtPersistance final = toPart.Annotations[ii];
						final.LoadObject(vers, integers, doubles, strings, features, annotations, related);
					}
				}
			}

			// fix part level tolerance (if it exists)
			if (fromPart.PartTolerance != null && !fromPart.PartTolerance.IsSuppressed)
			{
				toPart.PartTolerance = Activator.CreateInstance(fromPart.PartTolerance.GetType()) as GdtAnnotation;
				IGdtPersistance persist = fromPart.PartTolerance as IGdtPersistance;
				if (persist != null)
				{
					int vers = persist.GetVersion();
					GdtPersistancePairCollection strings = persist.GetStrings();
					GdtPersistancePairCollection integers = persist.GetIntegers();
					GdtPersistancePairCollection doubles = persist.GetDoubles();
					GdtPersistancePairCollection features = persist.GetFeatures();
					GdtPersistancePairCollection annotations = persist.GetAnnotations();
					GdtPersistancePairCollection related = persist.GetRelatedObjects();

					// fix any references to annotations
					for (int jj = 0; ok && jj < annotations.Count; jj++)
					{
						int index = fromPart.Annotations.IndexOf(annotations[jj].NamedObject as GdtAnnotation);
						if (index >= 0)
						{
							annotations[jj].NamedObject = toPart.Annotations[index];
						}
						else
						{
							ok = false;
						}
					}

					// fix any referened related objects
					for (int jj = 0; ok && jj < related.Count; jj++)
					{
						ok = RecursiveFix(fromPart, toPart, partFeatures, related[jj].NamedObject as IGdtPersistance);
					}
					if (ok)
					{
						// reverse the persistance to load the object in its new location
						IGdtPersistance final = toPart.PartTolerance as IGdtPersistance;
						final.LoadObject(vers, integers, doubles, strings, features, annotations, related);

						if (fromPart.PartTolerance.Tag != null)
						{
							toPart.PartTolerance.Tag = fromPart.PartTolerance.Tag;
						}
					}
				}
			}

			// if we succeeded, drop the extra referenced features that were not in the original part
			if (ok)
			{
				// The trim runs only on success. When the copy fails, toPart keeps the appended
				// extra features. The loop walks backward from the end, so the indices still to be
				// removed stay valid.
				for (int ii = toPart.Features.Count - 1; ii >= numToCopy; ii--)
				{
					toPart.Features.Remove(ii);
				}
			}

			return ok;
		}

		/// <summary>
		/// private method used in part to tie references between GDT objects
		/// </summary>
		/// <param name="fromPart">original GDT part</param>
		/// <param name="newpart">GDT part being copied to</param>
		/// <param name="partFeatures">list of features to be copied</param>
		/// <param name="persist">GDT object being copied</param>
		/// <returns>true if all references were resolved</returns>
		static private bool RecursiveFix(GdtPart fromPart, GdtPart newpart, GdtFeatureCollection partFeatures, IGdtPersistance persist)
		{
			bool ok = true;
			if (persist != null)
			{
				int vers = persist.GetVersion();
				GdtPersistancePairCollection strings = persist.GetStrings();
				GdtPersistancePairCollection integers = persist.GetIntegers();
				GdtPersistancePairCollection doubles = persist.GetDoubles();
				GdtPersistancePairCollection features = persist.GetFeatures();
				GdtPersistancePairCollection annotations = persist.GetAnnotations();
				GdtPersistancePairCollection related = persist.GetRelatedObjects();

				// if this is a collection based object, we need to clear it before re-adding it below
				CollectionBase coll = persist as CollectionBase;
				if (coll != null) coll.Clear();

				//fix any references to features
				for (int jj = 0; ok && jj < features.Count; jj++)
				{
					int index = partFeatures.IndexOf(features[jj].NamedObject as GdtFeature);
					if (index >= 0)
					{
						features[jj].NamedObject = newpart.Features[index];
					}
					else
					{
						ok = false;
					}
				}

				// fix any references to annotations
				for (int jj = 0; ok && jj < annotations.Count; jj++)
				{
					int index = fromPart.Annotations.IndexOf(annotations[jj].NamedObject as GdtAnnotation);
					if (index >= 0)
					{
						annotations[jj].NamedObject = newpart.Annotations[index];
					}
					else
					{
						ok = false;
					}
				}

				// fix any referened related objects
				for (int jj = 0; ok && jj < related.Count; jj++)
				{
					ok = RecursiveFix(fromPart, newpart, partFeatures, related[jj].NamedObject as IGdtPersistance);
				}

				// persist the data back into this object
				persist.LoadObject(vers, integers, doubles, strings, features, annotations, related);
			}
			return ok;
		}

		/// <summary>
		/// method to close the part and release its resources
		/// </summary>
		public void Close()
		{
			// Clearing here also empties the solver list through the change handler, and the
			// solver list is then explicitly set empty as well.
			_simultanousAnnotations.Clear();
			_partSimultaneous.SetTolerances(new GdtAnalysis.GdtObjectCollection());

            // make sure the marshalling for this interface reference is properly released
            for (int ii = 0; ii < _features.Count; ii++)
			{
                ReleaseGdtObject(_features[ii]);
            }

			for (int ii = 0; ii < _annotations.Count; ii++)
			{
                ReleaseGdtObject(_annotations[ii]);
            }

            // The part tolerance is released and set to null. The block tolerances are kept.
            if ( _partTolerance != null )
            {
                ReleaseGdtObject(_partTolerance);
                _partTolerance = null;
            }


			_features.Clear();
			_annotations.Clear();
			
		}

		/// <summary>
		/// method to compare two GDT parts for similarity
		/// </summary>
		/// <param name="comparePart">part to compare against</param>
		/// <param name="same">if something is found that is different, set to false</param>
		/// <returns>collection of messages indicating why they are different</returns>
		public GdtMessageCollection CompareTo(GdtPart comparePart, ref bool same)
		{
			GdtMessageCollection ret = new GdtMessageCollection();

			// Both parts are compared through clones, which are closed at the end, so neither
			// original is changed. Cloning also drops features that are only referenced and not
			// owned, so both sides are compared on the same basis.
			GdtPart myPart = this.Clone() as GdtPart;
			GdtPart otherPart = comparePart.Clone() as GdtPart;

			// compare name
			if (myPart.Name != otherPart.Name)
			{
				string mess = "Part names don't match.";
				ret.Add(mess);
			}
			// compare comments
			if (myPart.Comment != otherPart.Comment)
			{
				string mess = "Part comments don't match.";
				ret.Add(mess);
			}

			// compare Block Tolerances
			if (myPart.BlockTolerances != null && otherPart.BlockTolerances != null)
			{
				IGdtPersistance me = myPart.BlockTolerances;
				IGdtPersistance them = otherPart.BlockTolerances;

				System.Collections.Specialized.StringCollection paths = new System.Collections.Specialized.StringCollection();
				paths.Add("BlockTolerances");

				CompareToData(paths, me, them, ret);
			}
			else if (this.BlockTolerances != null || otherPart.BlockTolerances != null)
			{
				string mess = "Incompatable block tolerances applied to parts.";
				ret.Add(mess);
			}

			// compare features
			if (myPart.Features.Count == otherPart.Features.Count)
			{
				// Features and annotations are matched by position, not by name. The same items in
				// a different order are reported as mismatches.
				for (int ii = 0; ii < myPart.Features.Count; ii++)
				{
					IGdtPersistance me = myPart.Features[ii];
					IGdtPersistance them = otherPart.Features[ii];

					System.Collections.Specialized.StringCollection paths = new System.Collections.Specialized.StringCollection();
					paths.Add(myPart.Features[ii].Name);

					CompareToData(paths, me, them, ret);
				}
			}
			else
			{
				string mess = "The number of features are not equal";
				ret.Add(mess);

				for (int ii = 0; ii < myPart.Features.Count; ii++)
				{
					if (otherPart.Features[myPart.Features[ii].Name] == null)
					{
						mess = string.Format("Feature missing {0}", myPart.Features[ii].Name);
						ret.Add(mess);
					}
				}

				for (int ii = 0; ii < otherPart.Features.Count; ii++)
				{
					if (myPart.Features[otherPart.Features[ii].Name] == null)
					{
						mess = string.Format("Feature missing {0}", otherPart.Features[ii].Name);
						ret.Add(mess);
					}
				}

			}

			// compare annotations
			if (myPart.Annotations.Count == otherPart.Annotations.Count)
			{
				for (int ii = 0; ii < myPart.Annotations.Count; ii++)
				{
					IGdtPersistance me = myPart.Annotations[ii];
					IGdtPersistance them = otherPart.Annotations[ii];

					System.Collections.Specialized.StringCollection paths = new System.Collections.Specialized.StringCollection();
					paths.Add(myPart.Annotations[ii].Name);

					CompareToData(paths, me, them, ret);
				}
			}
			else
			{
				string mess = "The number of annotations are not equal";
				ret.Add(mess);

				for (int ii = 0; ii < myPart.Annotations.Count; ii++)
				{
					if (otherPart.Annotations[myPart.Annotations[ii].Name] == null)
					{
						mess = string.Format("Annotation missing {0}", myPart.Annotations[ii].Name);
						ret.Add(mess);
					}
				}

				for (int ii = 0; ii < otherPart.Annotations.Count; ii++)
				{
					if (myPart.Annotations[otherPart.Annotations[ii].Name] == null)
					{
						mess = string.Format("Annotation missing {0}", otherPart.Annotations[ii].Name);
						ret.Add(mess);
					}
				}
			}

			// compare part tolerance (if exists)
			if (myPart.PartTolerance != null && otherPart.PartTolerance != null)
			{
				IGdtPersistance me = myPart.PartTolerance;
				IGdtPersistance them = otherPart.PartTolerance;

				System.Collections.Specialized.StringCollection paths = new System.Collections.Specialized.StringCollection();
				paths.Add(myPart.PartTolerance.Name);

				CompareToData(paths, me, them, ret);
			}
			else if (myPart.PartTolerance != null || otherPart.PartTolerance != null)
			{
				string mess = string.Format("Part tolerance is different");
				ret.Add(mess);
			}


			myPart.Close();
			otherPart.Close();

			// same is always overwritten from the message count, not only set to false when a
			// difference is found.
			same = ret.Count == 0;

			return ret;
		}

		/// <summary>
		/// private method used to re-create part structures for comparison
		/// </summary>
		/// <param name="property">path of data objects</param>
		/// <param name="persist1">part for comparison</param>
		/// <param name="persist2">other part for comparison</param>
		/// <param name="ret">destination for messages back to user</param>
		private void CompareToData(System.Collections.Specialized.StringCollection property, IGdtPersistance persist1, IGdtPersistance persist2, GdtMessageCollection ret)
		{
			GdtPersistancePairCollection strings1 = persist1.GetStrings();
			GdtPersistancePairCollection integers1 = persist1.GetIntegers();
			GdtPersistancePairCollection doubles1 = persist1.GetDoubles();
			GdtPersistancePairCollection features1 = persist1.GetFeatures();
			GdtPersistancePairCollection annotations1 = persist1.GetAnnotations();
			GdtPersistancePairCollection related1 = persist1.GetRelatedObjects();

			GdtPersistancePairCollection strings2 = persist2.GetStrings();
			GdtPersistancePairCollection integers2 = persist2.GetIntegers();
			GdtPersistancePairCollection doubles2 = persist2.GetDoubles();
			GdtPersistancePairCollection features2 = persist2.GetFeatures();
			GdtPersistancePairCollection annotations2 = persist2.GetAnnotations();
			GdtPersistancePairCollection related2 = persist2.GetRelatedObjects();

			string property_map = property[0];
			for (int ii = 1; ii < property.Count; ii++)
			{
				property_map = string.Format("{0}.{1}", property_map, property[ii]);
			}

			// When the counts of a value kind differ, that kind is skipped with no message. Items
			// are paired by position, so a mismatch in the pair name is not detected.
			if (strings1.Count == strings2.Count)
			{
				for (int ii = 0; ii < strings1.Count; ii++)
				{
					// CadIdentifier strings are skipped, so parts that differ only in that value
					// still compare as the same.
					if (strings1[ii].Name != "CadIdentifier")
					{
						string str1 = strings1[ii].NamedObject as string;
						string str2 = strings2[ii].NamedObject as string;
						if (str1 != str2)
						{
							string prop = string.Format("{0}.{1}", property_map, strings1[ii].Name);
							string mess = string.Format("String doesn't match for {0} : |{1}| -> |{2}|", prop, str1, str2);
							ret.Add(mess);
						}
					}
				}
			}
			if (integers1.Count == integers2.Count)
			{
				for (int ii = 0; ii < integers1.Count; ii++)
				{
					int int1 = (int)integers1[ii].NamedObject;
					int int2 = (int)integers2[ii].NamedObject;
					if (int1 != int2)
					{
						string prop = string.Format("{0}.{1}", property_map, integers1[ii].Name);
						string mess = string.Format("Integer doesn't match for {0} : |{1}| -> |{2}|", prop, int1, int2);
						ret.Add(mess);
					}
				}
			}
			if (doubles1.Count == doubles2.Count)
			{
				for (int ii = 0; ii < doubles1.Count; ii++)
				{
					double d1 = (double)doubles1[ii].NamedObject;
					double d2 = (double)doubles2[ii].NamedObject;
                    // Doubles within 0.0001 of each other count as equal. For example, 1.00004
                    // against 1.0 matches, and 1.0002 against 1.0 does not.
                    if (Math.Abs(d1 - d2) > 0.0001)
					{
						string prop = string.Format("{0}.{1}", property_map, doubles1[ii].Name);
						string mess = string.Format("Double doesn't match for {0} : |{1:F4}| -> |{2:F4}|", prop, d1, d2);
						ret.Add(mess);
					}
				}
			}
			if (features1.Count != features2.Count)
			{
				string mess = string.Format("Number of features don't match for {0}", property_map);
				ret.Add(mess);
			}
			if (annotations1.Count != annotations2.Count)
			{
				string mess = string.Format("Number of annotations don't match for {0}", property_map);
				ret.Add(mess);
			}

			if (related1.Count == related2.Count)
			{
				for (int ii = 0; ii < related1.Count; ii++)
				{
					IGdtPersistance per1 = related1[ii].NamedObject as IGdtPersistance;
					IGdtPersistance per2 = related2[ii].NamedObject as IGdtPersistance;

					System.Collections.Specialized.StringCollection path = new System.Collections.Specialized.StringCollection();
					for (int jj = 0; jj < property.Count; jj++) path.Add(property[jj]);
					path.Add(related1[ii].Name);

					// This recurses into related objects. The path grows by one name each level,
					// giving messages such as BlockTolerances.X.Y.
					CompareToData(path, per1, per2, ret);
				}
			}
        }

		/// <summary>
		/// method to start the rollback state on a part
		/// </summary>
		/// <returns>true if state is started</returns>
		public bool StartRollback()
		{
			bool rolled = false;

			if (!IsInRollbackState)
			{
				// The snapshot is a deep copy made by Clone. Calling again while already in
				// rollback state leaves the first snapshot in place and returns false.
				_rollBackPart = this.Clone() as GdtPart;
				rolled = true;
			}
			return rolled;
		}

		/// <summary>
		/// property to state if the part is in the rollback mode
		/// </summary>
		public bool IsInRollbackState
		{
			get
			{
				return _rollBackPart != null;
			}
		}

		/// <summary>
		/// method to finalize the change state (ends rollback mode)
		/// </summary>
		/// <returns>true if successful</returns>
		public bool Commit()
		{
			bool commit = false;
			if (_rollBackPart != null)
			{
				// The snapshot is closed when it is dropped, as CompareTo closes its clones.
				_rollBackPart.Close();
				_rollBackPart = null;
				commit = true;
			}
			return commit;
		}

		/// <summary>
		/// method to rollback all changes to part since rollback mode was started
		/// </summary>
		/// <returns>true if successful</returns>
		public bool Rollback()
		{
			bool rolled = false;

			if (_rollBackPart != null)
			{
				Close();
				// Close empties this part before the saved clone is copied back in. Without it,
				// the restored features and annotations would be added next to the current ones.
				rolled = CopyTo(_rollBackPart, this);
				_rollBackPart.Close();
				_rollBackPart = null;
			}
			return rolled;
		}
	}
}
