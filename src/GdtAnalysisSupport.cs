/*
 * Writes analysis objects to a tagged binary format, reads them back, and supports COM clients of
 * the analysis library. CComStream adapts a COM IStream to a .NET Stream, so the IStream overloads
 * of GdtBinaryPersistance can hand it to a BinaryWriter or BinaryReader. The writer emits each
 * entity as a type header, a version and optional named sections, and recurses into features,
 * annotations and related objects. The reader creates instances from the stored type names and
 * passes the collected pairs to each object's LoadObject. GdtAnnotationCollection keeps
 * annotations in list order, caches them by UserAttribute, and raises change events carrying
 * AnnotationCollectionChangedEventArgs from its Add, Insert, Remove and Clear.
 * FeatureCollectionChangedEventArgs carries the same kind of data for features.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

using MidaVex.GdtAnalysis;

namespace MidaVex.GdtAnalysisSupport
{
    #region Stream Interop types

    // Wrapper around COM Stream
    class CComStream : Stream
    {
        /// <summary>
        /// The wrapped COM stream. It is null after Close, and that is how every member except
        /// Close and the Can* properties detects a closed wrapper and throws
        /// ObjectDisposedException.
        /// </summary>
        System.Runtime.InteropServices.ComTypes.IStream m_pOrigStream;
        /// <summary>
        /// A null stream is rejected here, so later members can rely on the field being set until
        /// Close.
        /// </summary>
        public CComStream(System.Runtime.InteropServices.ComTypes.IStream theOrigStream)
        {
            if (theOrigStream != null)
            {
                m_pOrigStream = theOrigStream;
            }
            else
            {
                throw new ArgumentNullException("theOrigStream");
            }
        }
        ~CComStream()
        {
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (m_pOrigStream == null)
            {
                throw new ObjectDisposedException("m_pOrigStream");
            }

            // IStream.Read reports its byte count through a pointer rather than a return value, so
            // four bytes of COM task memory are allocated to receive it and freed before
            // returning.
            IntPtr bytesActuallyReadPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int32)));
            int nCountBytesRead = 0;
            // IStream.Read has no offset parameter and always fills from element zero, so a
            // nonzero offset reads into a temporary array and copies only the bytes actually read.
            // Example: offset 10, count 100 and 60 bytes left give a 100-byte temporary, 60 bytes
            // copied to buffer[10..69] and a return of 60.
            if (offset != 0)
            {
                byte[] tempBuffer = new byte[count];
                m_pOrigStream.Read(tempBuffer, count, bytesActuallyReadPtr);

                nCountBytesRead = System.Runtime.InteropServices.Marshal.ReadInt32(bytesActuallyReadPtr);
                // Copy the data read at the right position in the buffer 
                Array.Copy(tempBuffer, 0, buffer, offset, nCountBytesRead);
            }
            else
            {
                // With offset zero the caller's array is filled directly, which avoids the extra
                // copy.
                m_pOrigStream.Read(buffer, count, bytesActuallyReadPtr);
                nCountBytesRead = System.Runtime.InteropServices.Marshal.ReadInt32(bytesActuallyReadPtr);
            }
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(bytesActuallyReadPtr);

            // Zero means the COM stream had nothing more, which is how Stream callers detect the
            // end.
            return nCountBytesRead;
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            if (m_pOrigStream == null)
            {
                throw new ObjectDisposedException("m_pOrigStream");
            }

            // As in Read, the count written comes back through COM memory that is allocated here
            // and freed below.
            IntPtr bytesActuallyWrittenPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int32)));
            // A nonzero offset copies buffer[offset..offset+count) into a fresh array, because
            // IStream.Write also starts at element zero.
            if (offset != 0)
            {
                int nLeftToCopy = count;
                byte[] tempBuffer = new byte[nLeftToCopy];
                Array.Copy(buffer, offset, tempBuffer, 0, nLeftToCopy);
                m_pOrigStream.Write(tempBuffer, nLeftToCopy, bytesActuallyWrittenPtr);
            }
            else
            {
                m_pOrigStream.Write(buffer, count, bytesActuallyWrittenPtr);
            }
            int nCountBytesWritten = System.Runtime.InteropServices.Marshal.ReadInt32(bytesActuallyWrittenPtr);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(bytesActuallyWrittenPtr);
        }
        public override Int64 Seek(Int64 offset, SeekOrigin origin)
        {
            if (m_pOrigStream == null)
            {
                throw new ObjectDisposedException("m_pOrigStream");
            }
            IntPtr newPositionPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(System.Runtime.InteropServices.Marshal.SizeOf(typeof(Int64)));
            // The cast relies on SeekOrigin's Begin, Current and End having the same numeric
            // values as the COM seek origins. The COM call writes the new absolute position into
            // eight bytes of task memory.
            m_pOrigStream.Seek(offset, (Int32)origin, newPositionPtr);
            Int64 newPosition = System.Runtime.InteropServices.Marshal.ReadInt64(newPositionPtr);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(newPositionPtr);
            return newPosition;
        }
        public override void SetLength(Int64 value)
        {
            if (m_pOrigStream == null)
            {
                throw new ObjectDisposedException("m_pOrigStream");
            }
            m_pOrigStream.SetSize(value);
        }
        public override void Flush()
        {
            if (m_pOrigStream == null)
            {
                throw new ObjectDisposedException("m_pOrigStream");
            }
            // Flush maps to IStream.Commit; Close commits the same way before it releases the
            // stream.
            m_pOrigStream.Commit(0);
        }
        /// <summary>
        /// Close can be called more than once: the first call commits, releases the COM reference
        /// and clears the field, and later calls find the field null and do nothing. Stream.Dispose
        /// calls Close, so a using block also releases the COM object.
        /// </summary>
        public override void Close()
        {
            if (m_pOrigStream != null)
            {
                m_pOrigStream.Commit(0);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_pOrigStream);
                m_pOrigStream = null;
                // Once the COM reference has been released, the finalizer has nothing left to do.
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// All three capabilities report true without asking the COM stream, and they stay true
        /// after Close.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }
        public override bool CanWrite
        {
            get { return true; }
        }
        public override bool CanSeek
        {
            get { return true; }
        }
        /// <summary>
        /// The length comes from the stream's statistics (cbSize) rather than from seeking to the
        /// end, so the current position is unchanged.
        /// </summary>
        public override Int64 Length
        {
            get
            {
                if (m_pOrigStream == null)
                {
                    throw new ObjectDisposedException("m_pOrigStream");
                }
                System.Runtime.InteropServices.ComTypes.STATSTG t;
                m_pOrigStream.Stat(out t , 1);
                return t.cbSize;
            }
        }
        public override Int64 Position
        {
            get
            {
                // A zero move from the current position returns the absolute position without
                // moving.
                return Seek(0, SeekOrigin.Current);
            }
            set
            {
                this.Seek(value, SeekOrigin.Begin);
            }
        }
    }
    #endregion

    #region AnnotationCollectionChanged Interop support

    // Types for Annotation collection changed events
    [System.Runtime.InteropServices.GuidAttribute("A3731668-348F-4F3B-8807-0A8128124AD5")]
    public partial class AnnotationCollectionChangedEventArgs : EventArgs
    {
        private AnnotationCollectionChangedAction eAction;
        private GdtAnalysis.GdtAnnotation ogdtannotation;

        /// <summary>
        /// Both values are fixed at construction. ChangedAnnotation is null for AnnotationsCleared,
        /// which GdtAnnotationCollection raises from OnClear.
        /// </summary>
        public AnnotationCollectionChangedEventArgs(GdtAnalysis.GdtAnnotation gdtannotation, AnnotationCollectionChangedAction action)
        {
            eAction = action;
            ogdtannotation = gdtannotation;
        }
        public AnnotationCollectionChangedAction Action
        {
            get
            {
                return eAction;
            }
        }
        public GdtAnalysis.GdtAnnotation ChangedAnnotation
        {
            get
            {
                return ogdtannotation;
            }
        }
    }
    #endregion

    #region GdtAnnotationCollection

    /// <summary>
    /// COM clients receive OnAnnotationCollectionChanged through the
    /// IAnnotationCollectionChangedEvents source interface named here.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("3DD1AE27-5C75-413E-A60B-E396E3F78B7D")]
    [System.Runtime.InteropServices.ComSourceInterfacesAttribute(typeof(GdtAnalysisSupport.IAnnotationCollectionChangedEvents))]
    //  A collection that stores 'GdtAnnotation' objects.
    public class GdtAnnotationCollection : CollectionBase
    {
        /// <summary>
        /// Handlers run synchronously inside the mutating call. For Add, Insert and Remove the list
        /// has already changed when the event fires, so an exception from a handler does not undo
        /// the change.
        /// </summary>
        public event AnnotationCollectionChangedDelegate OnAnnotationCollectionChanged;

        //hashtable to store the gdtannotation against GdtObject.userattribute
        Hashtable _hashUserAttributes = new Hashtable();

        //  Adds a GdtAnnotation to the end of the GdtAnnotationCollection. 
        public void Add(GdtAnnotation annotation)
        {
            // The element goes into the list first, then its UserAttribute key is cached. An
            // existing key is overwritten, so the cache points at the latest annotation added or
            // inserted under that value.
            List.Add(annotation);
            _hashUserAttributes[annotation.UserAttribute] = annotation;
            if (OnAnnotationCollectionChanged != null)
            {
                // Handlers see the collection already containing the new annotation.
                OnAnnotationCollectionChanged(this, new AnnotationCollectionChangedEventArgs(annotation, AnnotationCollectionChangedAction.AnnotationAdded));
            }
        }


        //  Removes the GdtAnnotation at the specified index. 
        public void Remove(int index)
        {
            // The annotation is read before removal so the event can carry it. An out-of-range
            // index throws here, leaving the list, the cache and the subscribers untouched.
            GdtAnnotation removedAnnotation = this[index];

            List.RemoveAt(index);

            if (removedAnnotation != null)
            {
                // The key is dropped even when another annotation shares the same UserAttribute.
                // UserAttributeItem then finds that other annotation by scanning and caches it
                // again.
                _hashUserAttributes.Remove(removedAnnotation.UserAttribute);
            }
            if (OnAnnotationCollectionChanged != null)
            {
                OnAnnotationCollectionChanged(this, new AnnotationCollectionChangedEventArgs(removedAnnotation, AnnotationCollectionChangedAction.AnnotationRemoved));
            }
        }

        // Copies the elements of the GdtAnnotationCollection to the target GdtAnnotationCollection, 
        // beginning at the specified index of the target GdtAnnotationCollection. 
        public void CopyTo(GdtAnnotationCollection myCollection, int index)
        {
            Array myAarray;
            // The array holds the target's items with this collection's items inserted at index.
            // Example: target [a,b,c], this [x,y] and index 1 give [a,x,y,b,c].
            myAarray = Array.CreateInstance(typeof(GdtAnnotation), Count + myCollection.Count);
            // Target items from index on move up by Count. An index past the target's end makes
            // List.CopyTo throw before the target is changed.
            for (int i = 0; i < myCollection.Count; i++)
            {
                myAarray.SetValue(myCollection[i], i < index ? i : i + Count);
            }
            // CollectionBase's inner list copies this collection's items into the gap at
            // index..index+Count-1 that the loop above left free.
            List.CopyTo(myAarray, index);
            // Clearing the target fires its AnnotationsCleared event and empties its cache.
            // Refilling through Add fires one AnnotationAdded per element and rebuilds the cache.
            // Example: a 3-item target and a 2-item source give one cleared event and five added
            // events.
            myCollection.Clear();
            for (int i = 0; i < myAarray.Length; i++)
            {
                myCollection.Add((GdtAnnotation)myAarray.GetValue(i));
            }
        }

        //  Gets the GdtAnnotation at the specified index. 
        public GdtAnnotation this[int index]
        {
            // The list indexer is used, so an out-of-range index throws
            // ArgumentOutOfRangeException.
            get { return ((GdtAnnotation)List[index]); }
        }

        // To GET annotation
        public GdtAnnotation this[string name]
        {
            get
            {
                // Linear search by Name in list order. The first match wins when names repeat,
                // null entries are skipped, and a missing name returns null rather than throwing.
                bool found = false;
                GdtAnnotation gdtAnnotationFound = null;
                for (int ii = 0; found == false && ii < List.Count; ii++)
                {
                    gdtAnnotationFound = ((GdtAnnotation)List[ii]);
                    if (gdtAnnotationFound != null && gdtAnnotationFound.Name == name)
                    {
                        found = true;
                    }
                }
                if (found)
                {
                    return gdtAnnotationFound;
                }
                return null;
            }
        }



        // Inserts a GdtAnnotation into the GdtAnnotationCollection at the specified index. 
        public void Insert(int index, GdtAnnotation value)
        {
            // List.Insert shifts later items up by one; the cache and the event then follow as in
            // Add.
            List.Insert(index, value);
            if (value != null)
            {
                _hashUserAttributes[value.UserAttribute] = value;
            }
            if (OnAnnotationCollectionChanged != null)
            {
                OnAnnotationCollectionChanged(this, new AnnotationCollectionChangedEventArgs(value, AnnotationCollectionChangedAction.AnnotationAdded));
            }

        }

        // Returns the zero-based index of the first occurrence of a GdtAnnotation in the GdtAnnotationCollection. 
        public int IndexOf(GdtAnnotation value)
        {
            // The inner list compares with Equals and returns -1 when the value is absent.
            return (List.IndexOf(value));
        }

        // Determines whether a GdtAnnotation is in the GdtAnnotationCollection. 
        public bool Contains(GdtAnnotation value)
        {
            // If value is not of type GdtAnnotation, this will return false. 
            return (List.Contains(value));
        }

        // Removes a specific GdtAnnotation from the GdtAnnotationCollection. 
        public void Remove(GdtAnnotation value)
        {
            // CollectionBase throws ArgumentException when the value is not in the list, so the
            // cache and event are reached only after a real removal. Only the first occurrence is
            // removed.
            List.Remove(value);
            if (value != null)
            {
                _hashUserAttributes.Remove(value.UserAttribute);
            }
            if (OnAnnotationCollectionChanged != null)
            {
                OnAnnotationCollectionChanged(this, new AnnotationCollectionChangedEventArgs(value, AnnotationCollectionChangedAction.AnnotationRemoved));
            }

        }
        protected override void OnClear()
        {
            if (OnAnnotationCollectionChanged != null)
            {
                // CollectionBase.Clear calls this before emptying its inner list, so handlers
                // still see the old items; the event carries no annotation.
                OnAnnotationCollectionChanged(this, new AnnotationCollectionChangedEventArgs(null, AnnotationCollectionChangedAction.AnnotationsCleared));
            }
            _hashUserAttributes.Clear();
            base.OnClear();
        }
        /// <summary>
        /// The cache is tried first. On a miss the list is scanned in order, and the first
        /// annotation with that UserAttribute is cached and returned, so keys dropped by Remove
        /// come back on demand. Returns null when nothing matches.
        /// </summary>
        public GdtAnnotation UserAttributeItem(int userAttribute)
        {
            if (_hashUserAttributes.ContainsKey(userAttribute))
            {
                return ((GdtAnnotation)_hashUserAttributes[userAttribute]);
            }
            foreach (GdtAnnotation gdtAnnotation in List)
            {
                if (gdtAnnotation.UserAttribute == userAttribute)
                {
                    _hashUserAttributes[gdtAnnotation.UserAttribute] = gdtAnnotation;
                    return gdtAnnotation;
                }
            }
            return null;
        }
    }
    #endregion


    #region GdtBinaryPersistance
    [System.Runtime.InteropServices.GuidAttribute("5C6FB3B5-AAFD-4BD6-A846-CCEB8FFFCBE9")]
    public class GdtBinaryPersistance
    {
        /// <summary>
        /// Features created by the top-level read, named by their written ids ("F" plus name).
        /// Nested entities resolve their feature references against these by name. Set only during
        /// a public GdtBinaryDeSerialize call.
        /// </summary>
        GdtPersistancePairCollection _features;
        /// <summary>
        /// Annotations created by the top-level read, named "A" plus name. They are matched the
        /// same way as _features, and also inside deferred loads.
        /// </summary>
        GdtPersistancePairCollection _annotations;
        /// <summary>
        /// Queued LoadObject calls for nested entities that referenced annotations not yet created.
        /// The top-level entity runs them just before its own LoadObject.
        /// </summary>
        List<Action> _deferredLoads;

        public GdtBinaryPersistance()
        {
            // No need to do anything
            // Serialize and DeSerialize initialize the members they need
        }
        // The following method is the only way to pass IStreams
        public bool GdtBinarySerialize(System.Runtime.InteropServices.ComTypes.IStream stm, IGdtPersistance persist)
        {
            // The COM stream is adapted so that COM and .NET callers share one writing path.
            CComStream css = new CComStream(stm);
            BinaryWriter bw = new BinaryWriter(css);
            return (GdtBinarySerialize(bw, persist));
        }
        // The following method is the only way to pass IStreams
        public object GdtBinaryDeSerialize(System.Runtime.InteropServices.ComTypes.IStream stm)
        {
            CComStream css = new CComStream(stm);
            BinaryReader br = new BinaryReader(css);
            // Returns the top-level object the stream describes, or null if the stream does not
            // start with an entity.
            return (GdtBinaryDeSerialize(br));
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool GdtBinarySerialize(BinaryWriter bw, IGdtPersistance persist)
        {
            // OnBeforeSerialize and OnAfterSerialize bracket the whole recursive write, so each
            // runs once per top-level call however many nested entities are written.
            GDTAnalysis.OnBeforeSerialize();
            // Passing true makes the top entity write the bodies of its features and annotations;
            // every nested call passes false.
            bool retval = GdtBinarySerialize(bw, persist, true);
            GDTAnalysis.OnAfterSerialize();
            return retval;
        }
        /// <summary>
        /// Writes one entity record: "Entity", the type's full name, the assembly's simple name and
        /// an Int32 version. Then come the nonempty sections in the fixed order Strings, Integers,
        /// Doubles, Features, Annotations, RelatedObjects, each opened by its name and closed by
        /// "End" plus that name, and finally "EndEntity". Returns false and writes nothing when
        /// either argument is null.
        /// </summary>
        bool GdtBinarySerialize(BinaryWriter bw, IGdtPersistance persist, bool expandGdtObjects)
        {
            bool retval = false;
            if (bw != null && persist != null)
            {
                // The reader checks this marker first and returns null for anything else.
                bw.Write("Entity");
                // Class fully qualified name
                bw.Write(persist.GetType().FullName);
                // Only the simple assembly name is stored; the reader passes it to Assembly.Load.
                bw.Write(persist.GetType().Assembly.GetName().Name);
                // The class version (overridable that is suggested to be used) 
                bw.Write(persist.GetVersion());

                // Put out string pairs
                GdtPersistancePairCollection oStrings = persist.GetStrings();
                // Null or empty sections are left out entirely; the reader treats every section as
                // optional.
                if (oStrings != null && oStrings.Count > 0)
                {
                    bw.Write("Strings");
                    // Null pairs are neither counted nor written, so the reader stays in step.
                    bw.Write(oStrings.Cast<GdtPersistancePair>().Count(p => p != null));
                    for (int i = 0; i < oStrings.Count; i++)
                    {
                        GdtPersistancePair pair = oStrings[i];
                        if (pair != null)
                        {
                            // Persist Values
                            bw.Write(pair.Name); // pair.Name instead of a hardcoded field name makes this extendable
                            // Values are written as ToString() text and read back as strings, so a
                            // non-string value comes back as its text.
                            bw.Write(pair.NamedObject.ToString());
                        }

                    }
                    bw.Write("EndStrings");
                }

                // Put out integer pairs
                GdtPersistancePairCollection oIntegers = persist.GetIntegers();
                if (oIntegers != null && oIntegers.Count > 0)
                {
                    bw.Write("Integers");
                    bw.Write(oIntegers.Cast<GdtPersistancePair>().Count(p => p != null));
                    for (int i = 0; i < oIntegers.Count; i++)
                    {
                        GdtPersistancePair pair = oIntegers[i];
                        if (pair != null)
                        {
                            // Persist Values
                            bw.Write(pair.Name);
                            // This is an unboxing cast: NamedObject must hold a boxed Int32, or an
                            // InvalidCastException stops the write partway through.
                            bw.Write((Int32)pair.NamedObject);
                        }
                    }
                    bw.Write("EndIntegers");
                }

                // Put out double pairs
                GdtPersistancePairCollection oDoubles = persist.GetDoubles();
                if (oDoubles != null && oDoubles.Count > 0)
                {
                    bw.Write("Doubles");
                    bw.Write(oDoubles.Cast<GdtPersistancePair>().Count(p => p != null));
                    for (int i = 0; i < oDoubles.Count; i++)
                    {
                        GdtPersistancePair pair = oDoubles[i];
                        if (pair != null)
                        {
                            // Persist Values
                            bw.Write(pair.Name);
                            // Likewise, NamedObject must hold a boxed double here.
                            bw.Write((double)pair.NamedObject);
                        }
                    }
                    bw.Write("EndDoubles");
                }

                // Store features
                GdtPersistancePairCollection oFeatures = persist.GetFeatures();
                if (oFeatures != null && oFeatures.Count > 0)
                {
                    // duplMap[i] becomes true when an earlier non-null pair has the same Name, and
                    // only the first pair of each name is written. Example: names a, b, a give
                    // false, false, true and a count of 2. Null pairs keep false but are neither
                    // counted nor written.
                    bool[] duplMap = new bool[oFeatures.Count];
                    bw.Write("Features");
                    int nUniqueNames = 0;
                    for (int i = 0; i < oFeatures.Count; i++)
                    {
                        GdtPersistancePair pair = oFeatures[i];
                        if (pair != null)
                        {
                            duplMap[i] = false;
                            for (int j = 0; duplMap[i] == false && j < i; j++)
                            {
                                GdtPersistancePair cmp = oFeatures[j];
                                if (cmp != null && pair.Name.CompareTo(cmp.Name) == 0)
                                {
                                    duplMap[i] = true; // Just changed a mapping at i from false to true.
                                }
                            }
                            if (duplMap[i] == false)
                            {
                                nUniqueNames++;
                            }
                        }
                    }
                    // All unique headers (id and type) come before any body, so the reader can
                    // create every feature before it reads a body that might refer to another.
                    bw.Write(nUniqueNames);
                    for (int i = 0; i < oFeatures.Count; i++)
                    {
                        if (duplMap[i] == false)
                        {
                            GdtPersistancePair pair = oFeatures[i];
                            if ((pair != null))
                            {
                                GdtObject oFeature = pair.NamedObject as GdtObject;
                                // The "F" prefix becomes part of the name the reader stores.
                                // Nested entities write the same prefixed id, so references match
                                // across levels.
                                string id = "F" + pair.Name.ToString();
                                bw.Write(id);
                                // Written as "FullName,AssemblyName"; the reader splits on commas
                                // and uses the first two fields.
                                string desc = oFeature.GetType().FullName + "," + oFeature.GetType().Assembly.GetName().Name;
                                bw.Write(desc);
                            }
                        }
                    }
                    for (int i = 0; expandGdtObjects == true && (i < oFeatures.Count); i++) // do this once only, circular referenced structured section will stop the recursion
                    {
                        if (duplMap[i] == false)
                        {
                            GdtPersistancePair pair = oFeatures[i];
                            if ((pair != null))
                            {
                                IGdtPersistance feature = pair.NamedObject as IGdtPersistance;
                                if (feature != null)
                                {
                                    // Nested bodies are written with expandGdtObjects false, so a
                                    // feature's own features and annotations appear only as name
                                    // references.
                                    GdtBinarySerialize(bw, feature, false);
                                }
                            }
                        }
                    }
                    bw.Write("EndFeatures");
                }
                // This section mirrors Features with an "A" prefix. It is written after Features,
                // so when the reader reaches a feature body, the annotations it names may not
                // exist yet; the reader handles that by deferring LoadObject.
                GdtPersistancePairCollection oAnnotations = persist.GetAnnotations();
                if (oAnnotations != null && oAnnotations.Count > 0)
                {
                    bool[] duplMap = new bool[oAnnotations.Count];
                    bw.Write("Annotations");
                    int nUniqueNames = 0;
                    for (int i = 0; i < oAnnotations.Count; i++)
                    {
                        GdtPersistancePair pair = oAnnotations[i];
                        if (pair != null)
                        {
                            duplMap[i] = false;
                            for (int j = 0; duplMap[i] == false && j < i; j++)
                            {
                                GdtPersistancePair cmp = oAnnotations[j];
                                if (cmp != null && pair.Name.CompareTo(cmp.Name) == 0)
                                {
                                    duplMap[i] = true; // Just changed a mapping at i from false to true.
                                }
                            }
                            if (duplMap[i] == false)
                            {
                                nUniqueNames++;
                            }
                        }
                    }
                    bw.Write(nUniqueNames);
                    for (int i = 0; i < oAnnotations.Count; i++)
                    {
                        if (duplMap[i] == false)
                        {
                            GdtPersistancePair pair = oAnnotations[i];
                            if (pair != null)
                            {
                                GdtObject oAnnotation = pair.NamedObject as GdtObject;
                                string id = "A" + pair.Name.ToString();
                                bw.Write(id);
                                string desc = oAnnotation.GetType().FullName + "," + oAnnotation.GetType().Assembly.GetName().Name;
                                bw.Write(desc);
                            }
                        }
                    }
                    // As with features, only the top-level call writes annotation bodies, in
                    // header order.
                    for (int i = 0; expandGdtObjects == true && (i < oAnnotations.Count); i++) // do this once only
                    {
                        if (duplMap[i] == false)
                        {

                            GdtPersistancePair pair = oAnnotations[i];
                            if (pair != null)
                            {
                                IGdtPersistance annotation = pair.NamedObject as IGdtPersistance;
                                if (annotation != null)
                                {
                                    GdtBinarySerialize(bw, annotation, false);
                                }
                            }
                        }
                    }
                    bw.Write("EndAnnotations");
                }
                GdtPersistancePairCollection oRelObs = persist.GetRelatedObjects();
                if (oRelObs != null && oRelObs.Count > 0)
                {
                    bw.Write("RelatedObjects");
                    // Only persistable objects are counted and named, as only they get a body below.
                    bw.Write(oRelObs.Cast<GdtPersistancePair>().Count(p => p != null && p.NamedObject is IGdtPersistance));
                    for (int i = 0; i < oRelObs.Count; i++)
                    {
                        GdtPersistancePair pair = oRelObs[i];
                        // The same filter as in the count, so the number of names written equals
                        // the number announced.
                        if (pair != null && pair.NamedObject is IGdtPersistance)
                        {
                            bw.Write(pair.Name.ToString());
                            // The type is informational only: the reader discards it and takes the
                            // type from each body's own header.
                            bw.Write(pair.NamedObject.GetType().ToString());
                        }
                    }
                    // Related objects get a body at every level, not just the top, and each is
                    // written with expandGdtObjects false.
                    for (int i = 0; (i < oRelObs.Count); i++)
                    {
                        GdtPersistancePair pair = oRelObs[i];
                        if (pair != null)
                        {
                            IGdtPersistance relObj = pair.NamedObject as IGdtPersistance;
                            if (relObj != null)
                            {
                                GdtBinarySerialize(bw, relObj, false);
                            }
                        }
                    }
                    bw.Write("EndRelatedObjects");
                }
                // The reader's section loop stops on any string that is not a section name, and
                // this marker is that string.
                bw.Write("EndEntity");
                retval = true;
            }
            return (retval);
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public object GdtBinaryDeSerialize(BinaryReader br)
        {
            // The following two are used in recursion and so they need to be valid members
            _features = new GdtPersistancePairCollection();
            _annotations = new GdtPersistancePairCollection();
            // All three members are shared by every recursive call of one read and cleared
            // afterward. A read that throws leaves them set until the next top-level call replaces
            // them.
            _deferredLoads = new List<Action>();

            // Used to collect all annotation and features before calling LoadObject on the final object
            object deSerialized = GdtBinaryDeSerialize(br, true, null);  // This one actually collects and loads annotions and features...

            _features = null;  // Made members to make deserializing annotations and features simpler to implement
            _annotations = null;
            _deferredLoads = null;

            return (deSerialized);
        }
        /// <summary>
        /// Loads the assembly by its stored simple name and accepts the type only if it exists, is
        /// concrete and is assignable to requiredBase; otherwise it throws InvalidDataException.
        /// Activator.CreateInstance then needs a public parameterless constructor.
        /// </summary>
        private static System.Type ResolvePersistedType(string assemblyName, string typeName, System.Type requiredBase)
        {
            Assembly a = Assembly.Load(assemblyName);
            System.Type t = a.GetType(typeName);
            if (t == null || t.IsAbstract || !requiredBase.IsAssignableFrom(t))
            {
                throw new InvalidDataException("Unexpected persisted type: " + typeName);
            }
            return t;
        }
        /// <summary>
        /// Reads one entity record. loadGdtObjects is true only at the top level. alreadyCreated is
        /// a placeholder made from a section header; it is filled in place, so other references
        /// keep pointing at the same instance. If the first string is not "Entity", returns null
        /// without reading further.
        /// </summary>
        object GdtBinaryDeSerialize(BinaryReader br, bool loadGdtObjects, object alreadyCreated)
        {
            object deSerialized = null;
            string sentinal = br.ReadString();
            if (sentinal.CompareTo("Entity") == 0)
            {
                if (alreadyCreated == null)
                {
                    string typeName = br.ReadString();
                    string assemblyName = br.ReadString();
                    System.Type t = ResolvePersistedType(assemblyName, typeName, typeof(IGdtPersistance));
                    deSerialized = Activator.CreateInstance(t);
                }
                else // existing object we are reusing instead of creating a new one
                {
                    // The stored names are read only to move past them; the placeholder's own type
                    // is kept.
                    string typeName = br.ReadString();
                    string assemblyName = br.ReadString();
                    deSerialized = alreadyCreated;
                }
                // Deferred loads below capture ver; i is the loop counter for every section.
                Int32 i, ver = br.ReadInt32(); // Read version for backwards compatibility
                GdtPersistancePairCollection vStrings = new GdtPersistancePairCollection();
                GdtPersistancePairCollection vIntegers = new GdtPersistancePairCollection();
                GdtPersistancePairCollection vDoubles = new GdtPersistancePairCollection();
                GdtPersistancePairCollection vFeatures = new GdtPersistancePairCollection();
                GdtPersistancePairCollection vAnnotations = new GdtPersistancePairCollection();
                GdtPersistancePairCollection vRelObjs = new GdtPersistancePairCollection();
                bool annotationsUnknown = false;
                // It all comes down to the fact that we do not know if we have reached strings yet
                {
                    bool stop = false;
                    // Sections are handled in whatever order they arrive, and a repeated section
                    // appends to the same lists. Any unrecognized string, normally "EndEntity",
                    // ends the loop.
                    while (stop == false)
                    {
                        sentinal = br.ReadString();
                        switch (sentinal)
                        {
                            case "Strings":
                                Int32 nStrings = br.ReadInt32();
                                for (i = 0; i < nStrings; i++)
                                {
                                    string name = br.ReadString();
                                    string value = br.ReadString();
                                    vStrings.Add(new GdtPersistancePair(name, value));
                                }
                                // The closing marker is read but not compared, so the count must
                                // be exact for the stream to stay aligned.
                                sentinal = br.ReadString(); // EndStrings
                                break;
                            case "Integers":
                                Int32 nIntegers = br.ReadInt32();
                                for (i = 0; i < nIntegers; i++)
                                {
                                    string name = br.ReadString();
                                    Int32 value = br.ReadInt32();
                                    vIntegers.Add(new GdtPersistancePair(name, value));
                                }
                                sentinal = br.ReadString(); // EndIntegers
                                break;

                            case "Doubles":
                                Int32 nDoubles = br.ReadInt32();
                                for (i = 0; i < nDoubles; i++)
                                {
                                    string name = br.ReadString();
                                    double value = br.ReadDouble();
                                    vDoubles.Add(new GdtPersistancePair(name, value));
                                }
                                sentinal = br.ReadString(); // EndDoubles
                                break;
                            case "Features":
                                Int32 nFeatures = br.ReadInt32();
                                for (i = 0; i < nFeatures; i++)
                                {
                                    string name = br.ReadString();
                                    string type = br.ReadString();
                                    vFeatures.Add(new GdtPersistancePair(name, type));
                                }
                                // Two passes: first every feature is created and registered in
                                // _features, then each body is read into its placeholder. A body
                                // can therefore refer to any feature of the top entity, including
                                // ones listed after it.
                                if (loadGdtObjects)
                                {
                                    for (i = 0; i < vFeatures.Count; i++) // vFeatures.Count == nFeatures
                                    {
                                        GdtPersistancePair pair = vFeatures[i];
                                        string description = pair.NamedObject as string; // Type, Assembly
                                        string[] cols = description.Split(',');
                                        string typeName = cols[0];
                                        string assemblyName = cols[1];
                                        System.Type t = ResolvePersistedType(assemblyName, typeName, typeof(GdtObject));
                                        pair.NamedObject = Activator.CreateInstance(t); // Use this class a temporary (local) holder
                                        _features.Add(pair);
                                    }

                                    for (i = 0; i < nFeatures; i++)
                                    {
                                        GdtPersistancePair pair = vFeatures[i];
                                        // Passing the placeholder makes the nested read fill it
                                        // instead of creating a new object.
                                        pair.NamedObject = GdtBinaryDeSerialize(br, false, pair.NamedObject);
                                    }
                                }
                                else // OK to parse without deserializing. Deal with resulting names only and do not create the objects.
                                {
                                    // Nested levels only map names to the top-level instances. A
                                    // name with no match keeps its "FullName,AssemblyName" text as
                                    // NamedObject when it is handed to LoadObject.
                                    for (i = 0; i < nFeatures; i++)
                                    {
                                        GdtPersistancePair pair = vFeatures[i];
                                        bool match = false;
                                        // Stops at the first match, so among duplicate names the
                                        // earliest wins.
                                        for (int j = 0; match == false && j < _features.Count; j++)
                                        {
                                            GdtPersistancePair cmp = _features[j];
                                            if (pair != null && cmp != null && pair.Name.CompareTo(cmp.Name) == 0)
                                            {
                                                match = true;
                                                pair.NamedObject = cmp.NamedObject;
                                            }
                                        }
                                    }
                                }
                                sentinal = br.ReadString(); // EndFeatures
                                break;
                            case "Annotations":
                                Int32 nAnnotations = br.ReadInt32();
                                for (i = 0; i < nAnnotations; i++)
                                {
                                    string name = br.ReadString();
                                    string type = br.ReadString();
                                    vAnnotations.Add(new GdtPersistancePair(name, type));
                                }
                                if (loadGdtObjects)
                                {
                                    for (i = 0; i < vAnnotations.Count; i++) // vAnnotations.Count == nAnnotations
                                    {
                                        GdtPersistancePair pair = vAnnotations[i];
                                        string description = pair.NamedObject as string; // Type, Assembly
                                        string[] cols = description.Split(',');
                                        string typeName = cols[0];
                                        string assemblyName = cols[1];
                                        System.Type t = ResolvePersistedType(assemblyName, typeName, typeof(GdtObject));
                                        pair.NamedObject = Activator.CreateInstance(t); // Use this class a temporary (local) holder
                                        // Registered before any annotation body is read, the same
                                        // way as _features above.
                                        _annotations.Add(pair);
                                    }

                                    for (i = 0; i < nAnnotations; i++)
                                    {
                                        GdtPersistancePair pair = vAnnotations[i];
                                        pair.NamedObject = GdtBinaryDeSerialize(br, false, pair.NamedObject);
                                    }
                                }
                                else // OK to parse without deserializing. Deal with resulting names only and do not create the objects.
                                {
                                    for (i = 0; i < nAnnotations; i++)
                                    {
                                        GdtPersistancePair pair = vAnnotations[i];
                                        bool match = false;
                                        for (int j = 0; match == false && j < _annotations.Count; j++)
                                        {
                                            GdtPersistancePair cmp = _annotations[j];
                                            if (pair != null && cmp != null && pair.Name.CompareTo(cmp.Name) == 0)
                                            {
                                                match = true;
                                                pair.NamedObject = cmp.NamedObject;
                                            }
                                        }
                                        // A name not yet in _annotations marks this entity for
                                        // deferred loading. Example: a feature body is read before
                                        // the top-level Annotations section, so its reference "A1"
                                        // finds nothing yet.
                                        annotationsUnknown |= !match;
                                    }
                                }
                                sentinal = br.ReadString(); // EndAnnotations
                                break;
                            case "RelatedObjects":
                                {
                                    Int32 nRelObjs = br.ReadInt32();
                                    for (i = 0; i < nRelObjs; i++)
                                    {
                                        string name = br.ReadString();
                                        string type = br.ReadString();
                                        // The type string is discarded; each body below names its
                                        // own type and is created through ResolvePersistedType.
                                        vRelObjs.Add(new GdtPersistancePair(name, null));
                                    }
                                    for (int j = 0; j < nRelObjs; j++)
                                    {
                                        GdtPersistancePair pair = vRelObjs[j];
                                        // Related objects are always new instances, never
                                        // placeholders, so two separate bodies produce two
                                        // separate objects.
                                        pair.NamedObject = GdtBinaryDeSerialize(br, false, null);
                                    }
                                    sentinal = br.ReadString(); // EndRelatedObjects
                                }
                                break;
                            default:
                                stop = true;
                                break;
                        }
                    }
                }
                // Only an IGdtPersistance gets LoadObject; a plain GdtObject placeholder is
                // returned as is.
                IGdtPersistance persist = deSerialized as IGdtPersistance;
                if (persist != null && annotationsUnknown)
                {
                    // An annotation referenced ahead of the top-level Annotations section (from a
                    // feature) is not created yet, so this object is loaded once the top level has
                    // read them all.
                    _deferredLoads.Add(delegate
                    {
                        // When the load runs, string placeholders are replaced by the annotation
                        // objects now in _annotations; names that still have no match stay
                        // strings.
                        foreach (GdtPersistancePair pair in vAnnotations)
                            foreach (GdtPersistancePair cmp in _annotations)
                                if (pair.NamedObject is string && pair.Name.CompareTo(cmp.Name) == 0) pair.NamedObject = cmp.NamedObject;
                        // Uses the version and lists captured when this entity was read, not state
                        // from later reads.
                        persist.LoadObject(ver, vIntegers, vDoubles, vStrings, vFeatures, vAnnotations, vRelObjs);
                    });
                }
                else if (persist != null)
                {
                    // Only the top-level entity runs the queued loads, in queue order, after all
                    // its sections have been read and before its own LoadObject. Example: feature
                    // F1's body references annotation A1, so F1 is queued; A1 is then created and
                    // loaded; then F1 loads here with A1 resolved, followed by the top entity.
                    if (loadGdtObjects) _deferredLoads.ForEach(load => load());
                    // Pass the "data read" here
                    persist.LoadObject(ver, vIntegers, vDoubles, vStrings, vFeatures, vAnnotations, vRelObjs);
                }
            }
            // Null when the stream has no "Entity" marker here; otherwise the created or reused
            // object.
            return deSerialized;
        }
    }
    #endregion
    #region Feature Interop support

    // Types for feature collection changed events
    [System.Runtime.InteropServices.GuidAttribute("E507B6FD-D632-4F36-92D3-F5186FDF5270")]
    public partial class FeatureCollectionChangedEventArgs : EventArgs
    {
        private FeatureCollectionChangedAction eAction;
        private GdtAnalysis.GdtFeature ogdtfeature;

        /// <summary>
        /// Both values are fixed at construction, and the class offers no way to change them.
        /// </summary>
        public FeatureCollectionChangedEventArgs(GdtAnalysis.GdtFeature gdtfeature, FeatureCollectionChangedAction action)
        {
            eAction = action;
            ogdtfeature = gdtfeature;
        }
        public FeatureCollectionChangedAction Action
        {
            get { return eAction; }
        }
        public GdtAnalysis.GdtFeature ChangedFeature
        {
            get { return ogdtfeature; }
        }


    }


    #endregion
}
