/*
 * Writes IGdtPersistance objects to XML and reads them back. Each object becomes one element named
 * by its full type name, with Assembly and Version attributes and optional sections for strings,
 * integers, doubles, features, annotations and related objects. Only the top-level object writes
 * its features and annotations in full; nested objects list them by name and type. Reading mirrors
 * that layout: the top level creates and registers each feature and annotation in shared lists,
 * nested objects bind to them by name, and objects whose annotations are not yet registered have
 * their LoadObject queued until the top level finishes.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysisSupport
{
  [GuidAttribute("714A87A1-B606-4687-9B30-3876D6ECD737")]
  public class GdtXmlPersistance 
  {
    public GdtXmlPersistance()
    {
    }

    /// <summary>
    /// Wraps the whole write between the library-wide OnBeforeSerialize and OnAfterSerialize hooks.
    /// It starts the recursion with expandGdtObjects set, so only this top-level object writes
    /// features and annotations in full. Returns false and writes nothing when the writer or the
    /// object is null.
    /// </summary>
    public bool GdtXmlSerialize(System.Xml.XmlWriter xw,  GdtAnalysis.IGdtPersistance persist)
    {
      GdtAnalysis.GDTAnalysis.OnBeforeSerialize();
      bool success = GdtXmlSerialize(xw, persist, true);
      GdtAnalysis.GDTAnalysis.OnAfterSerialize();
      return success;
    }

    /// <summary>
    /// Writes persist as one element and recurses for child objects. Every recursive call passes
    /// false for expandGdtObjects, so nested objects write features and annotations only as
    /// reference attributes, while related objects are written in full at every level.
    /// </summary>
    private bool GdtXmlSerialize(System.Xml.XmlWriter xw, GdtAnalysis.IGdtPersistance persist, bool expandGdtObjects)
    {
      bool success = false;

      if (xw != null && persist != null)
      {
        // GdtXmlDeSerialize reloads the type from exactly these two values: the element name as
        // the full type name and Assembly as the simple assembly name.
        xw.WriteStartElement(persist.GetType().FullName);
        xw.WriteAttributeString("Assembly",persist.GetType().Assembly.GetName().Name);
        xw.WriteAttributeString("Version",persist.GetVersion().ToString());

        // A section is written only when its map has entries. Each pair becomes one attribute of
        // the section element, so every Name must be usable as an XML attribute name.
        GdtAnalysis.GdtPersistancePairCollection stringMap = persist.GetStrings();

        if (stringMap != null && stringMap.Count > 0)
        {
          xw.WriteStartElement("Strings");
          for (int i = 0; i < stringMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = stringMap[i];
            if (keyVal != null)
            {
              xw.WriteAttributeString(keyVal.Name,keyVal.NamedObject.ToString());
            }
          }
          xw.WriteEndElement();
        }

        GdtAnalysis.GdtPersistancePairCollection intMap = persist.GetIntegers();

        if (intMap != null && intMap.Count > 0)
        {
          xw.WriteStartElement("Integers");
          for (int i = 0; i < intMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = intMap[i];
            if (keyVal != null)
            {
              xw.WriteAttributeString(keyVal.Name,keyVal.NamedObject.ToString());
            }
          }
          xw.WriteEndElement();
        }

        GdtAnalysis.GdtPersistancePairCollection dblMap = persist.GetDoubles();

        if (dblMap != null && dblMap.Count > 0)
        {
          xw.WriteStartElement("Doubles");
          for (int i = 0; i < dblMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = dblMap[i];
            if (keyVal != null)
            {
              // Doubles are formatted with the invariant culture, so 2.5 is always written as
              // "2.5" and never "2,5", matching the invariant Double.Parse used when reading.
              xw.WriteAttributeString(keyVal.Name,((IFormattable)keyVal.NamedObject).ToString(null, CultureInfo.InvariantCulture));
            }
          }
          xw.WriteEndElement();
        }

        GdtAnalysis.GdtPersistancePairCollection featMap = persist.GetFeatures();

        if (featMap != null && featMap.Count > 0)
        {
          // duplMap marks entries whose name repeats an earlier non-null entry, so each feature is
          // written once. For example, names a, b, a give false, false, true, the attributes Fa
          // and Fb, and two child elements in that order.
          bool[] duplMap = new bool[featMap.Count];
          xw.WriteStartElement("Features");
          for (int i = 0; i < featMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = featMap[i];
            if (keyVal != null)
            {
              // A null entry keeps this false, but both loops skip it through their own null
              // checks.
              duplMap[i] = false; //assume this is not a duplicate
              //See if key already exist at previous or current iteration
              for (int j = 0; j < i; j++)
              {
                GdtAnalysis.GdtPersistancePair othKeyVal = featMap[j];
                if ((othKeyVal != null) && (keyVal.Name.CompareTo(othKeyVal.Name) == 0))
                {
                  duplMap[i] = true;
                }
              }
                
              if (!duplMap[i])
              {
                GdtAnalysis.GdtObject gObj = keyVal.NamedObject as GdtAnalysis.GdtObject;
                // The attribute name is the pair's name prefixed with "F". Its value is "full type
                // name,assembly name", which the reader splits at the comma to recreate the
                // instance.
                xw.WriteAttributeString("F" + keyVal.Name.ToString(), gObj.GetType().FullName + "," + gObj.GetType().Assembly.GetName().Name);
              }
                  
            }
          }
          // Child elements are written in the same order as the attributes above, because the
          // reader pairs child i with attribute i by position.
          for ( int i = 0;expandGdtObjects&& (i < featMap.Count); i++)
          {
            if (!duplMap[i])
            {
              GdtAnalysis.GdtPersistancePair keyVal = featMap[i];
              if (keyVal != null)
              {
                GdtAnalysis.IGdtPersistance gdtObject = keyVal.NamedObject as GdtAnalysis.IGdtPersistance;
                if (gdtObject != null)
                {
                  // The nested call passes false, so features and annotations inside a feature are
                  // written only as references.
                  GdtXmlSerialize(xw, gdtObject, false);
                }
              }
            }
          }
          xw.WriteEndElement();
        }

        GdtAnalysis.GdtPersistancePairCollection annMap = persist.GetAnnotations();

        if (annMap != null && annMap.Count > 0)
        {
          // Annotations follow the feature scheme, with an "A" name prefix, the same duplicate
          // filtering and the same positional child order.
          bool[] duplMap = new bool[annMap.Count];
          xw.WriteStartElement("Annotations");
          for (int i = 0; i < annMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = annMap[i];
            if (keyVal != null)
            {
              duplMap[i] = false; //assume this is not a duplicate
              //See if key already exist at previous or current iteration
              for (int j = 0; j < i; j++)
              {
                GdtAnalysis.GdtPersistancePair othKeyVal = annMap[j];
                if ((othKeyVal != null) && (keyVal.Name.CompareTo(othKeyVal.Name) == 0))
                {
                  duplMap[i] = true;
                }
              }
                
              if (!duplMap[i])
              {
                GdtAnalysis.GdtObject gObj = keyVal.NamedObject as GdtAnalysis.GdtObject;
                xw.WriteAttributeString("A" + keyVal.Name.ToString(), gObj.GetType().FullName + "," + gObj.GetType().Assembly.GetName().Name);
              }
                  
            }
          }
          for ( int i = 0;expandGdtObjects && (i < annMap.Count); i++)
          {
            if (!duplMap[i])
            {
              GdtAnalysis.GdtPersistancePair keyVal = annMap[i];
              if (keyVal != null)
              {
                GdtAnalysis.IGdtPersistance gdtObject = keyVal.NamedObject as GdtAnalysis.IGdtPersistance;
                if (gdtObject != null)
                {
                  GdtXmlSerialize(xw, gdtObject, false);
                }
              }
            }
          }
          xw.WriteEndElement();
        }

        GdtAnalysis.GdtPersistancePairCollection objMap = persist.GetRelatedObjects();

        if (objMap != null && objMap.Count > 0)
        {
          // One attribute per IGdtPersistance entry, named after the entry and holding its runtime
          // type name. The reader uses only the attribute names and their count.
          xw.WriteStartElement("RelatedObjects");        
          for (int i = 0; i < objMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = objMap[i];
            if (keyVal != null && keyVal.NamedObject is GdtAnalysis.IGdtPersistance)
            {
              xw.WriteAttributeString(keyVal.Name.ToString(), keyVal.NamedObject.GetType().ToString());
            }
          }
          // Unlike features and annotations, related objects are expanded whatever
          // expandGdtObjects is, so each nested level writes its own related objects.
          for ( int i = 0;i < objMap.Count; i++)
          {
            GdtAnalysis.GdtPersistancePair keyVal = objMap[i];
            if (keyVal != null)
            {
              GdtAnalysis.IGdtPersistance gdtObject = keyVal.NamedObject as GdtAnalysis.IGdtPersistance;
              if (gdtObject != null)
              {
                GdtXmlSerialize(xw, gdtObject, false);
              }
            }
          }
          xw.WriteEndElement();
        }
        xw.WriteEndElement();
        success = true;
      }
      return success;

    }



    /// <summary>
    /// Creates the shared registries and the deferred-load queue, reads the top-level object with
    /// loadGdtObjects set, then releases them so no state survives between calls. The reader must
    /// be positioned on the object's start element; otherwise the result is null.
    /// </summary>
    public object GdtXmlDeSerialize(System.Xml.XmlReader xr)
    {
      _features = new GdtAnalysis.GdtPersistancePairCollection();
      _annotations = new GdtAnalysis.GdtPersistancePairCollection();
      _deferredLoads = new System.Collections.Generic.List<Action>();
      Object deSerialized = GdtXmlDeSerialize(xr, true, null);
      _features = null;
      _annotations = null;
      _deferredLoads = null;
      return deSerialized;
    }

    /// <summary>
    /// Reads one object element and returns the instance. loadGdtObjects is true only for the
    /// top-level call. alreadyCreated supplies an instance made earlier for a feature or
    /// annotation, so its element fills that object instead of creating a new one. If the reader is
    /// not on an element, nothing is read and null is returned.
    /// </summary>
    private object GdtXmlDeSerialize(System.Xml.XmlReader xr, bool loadGdtObjects, object alreadyCreated)
    {
      Object deSerialized = null;
      if (xr.NodeType == XmlNodeType.Element)
      {
        if (alreadyCreated == null)
        {
          string objectClassName = xr.Name;
          xr.MoveToAttribute("Assembly");
          string assemblyName = xr.Value;
          // The type must implement IGdtPersistance; otherwise ResolvePersistedType throws an
          // XmlException.
          Type srcType = ResolvePersistedType(assemblyName, objectClassName, typeof(GdtAnalysis.IGdtPersistance));
          deSerialized = Activator.CreateInstance(srcType);
        }
        else
        {
          deSerialized = alreadyCreated;
        }


        xr.MoveToAttribute("Version");
        int version = Int32.Parse(xr.Value);
        // Moves from the start tag onto its first child node, normally the first section element.
        xr.Read();

        GdtAnalysis.GdtPersistancePairCollection stringMap = new GdtAnalysis.GdtPersistancePairCollection();
        GdtAnalysis.GdtPersistancePairCollection intMap = new GdtAnalysis.GdtPersistancePairCollection();
        GdtAnalysis.GdtPersistancePairCollection dblMap = new GdtAnalysis.GdtPersistancePairCollection();
        GdtAnalysis.GdtPersistancePairCollection featMap = new GdtAnalysis.GdtPersistancePairCollection();
        GdtAnalysis.GdtPersistancePairCollection annMap = new GdtAnalysis.GdtPersistancePairCollection();
        GdtAnalysis.GdtPersistancePairCollection objMap = new GdtAnalysis.GdtPersistancePairCollection();

        // readNext is set when the reader now sits on an element. It makes the final Read step
        // past this object's end tag once the loop stops on a non-element node. It is cleared when
        // an unrecognised element stops the loop, leaving that element for the caller.
        bool readNext = (xr.NodeType == XmlNodeType.Element);
        bool annotationsUnknown = false;

        bool breakLoop = false;
        while ((!breakLoop) && (xr.NodeType == XmlNodeType.Element))
        {
          //Load the */Strings
          switch (xr.Name)
          {
              //LOAD STRINGS
            case "Strings":
              {
                int attrCount = xr.AttributeCount;
                for (int i = 0; i < xr.AttributeCount; i++)
                {
                  xr.MoveToAttribute(i);
                  string key = xr.Name;
                  string val = xr.Value;
                  stringMap.Add(new GdtAnalysis.GdtPersistancePair(key, val));
                }
                // Steps past the attribute-only Strings element to the next section.
                xr.Read();
              }
              break;
              //LOAD INTEGERS
            case "Integers":
              {
                int attrCount = xr.AttributeCount;
                for (int i = 0; i < attrCount; i++)
                {
                  xr.MoveToAttribute(i);
                  string key = xr.Name;
                  int val = Int32.Parse(xr.Value);
                  intMap.Add(new GdtAnalysis.GdtPersistancePair(key, val));
                }
                xr.Read();
              }
              break;
              //LOAD DOUBLES
            case "Doubles":
              {
                int attrCount = xr.AttributeCount;
                for (int i = 0; i < attrCount; i++)
                {
                  xr.MoveToAttribute(i);
                  string key = xr.Name;
                  // Uses the invariant culture to match the writer, so "2.5" parses the same way
                  // under any locale.
                  double val = Double.Parse(xr.Value, CultureInfo.InvariantCulture);
                  dblMap.Add(new GdtAnalysis.GdtPersistancePair(key, val));
                }
                xr.Read();
              }
              break;
              //LOAD FEATURES
            case "Features":
              {
                int attrCount = xr.AttributeCount;
                for (int i = 0; i < attrCount; i++)
                {
                  xr.MoveToAttribute(i);
                  string name = xr.Name;
                  string val = xr.Value;
                  // Values are still "type,assembly" strings at this point. Names keep their "F"
                  // prefix, as do the names nested objects look up in _features, so both sides
                  // compare prefixed names.
                  featMap.Add(new GdtAnalysis.GdtPersistancePair(name, val));
                }
                // At the top level, every feature is created from its stored type, which must
                // derive from GdtObject. Each one is registered in _features before any child is
                // read, so nested elements can already refer to it.
                if (loadGdtObjects)
                {
                  for (int i=0; i< featMap.Count; i++)
                  {
                    GdtAnalysis.GdtPersistancePair featGdtPersist = featMap[i];
                    string featGdtPersistClass = featGdtPersist.NamedObject as string;
                    string[] splitStrs = featGdtPersistClass.Split(new char[]{','});
                    string typeName = splitStrs[0];
                    string assemblyName = splitStrs[1];
                    Type srcType = ResolvePersistedType(assemblyName, typeName, typeof(GdtAnalysis.GdtObject));
                    featGdtPersist.NamedObject = Activator.CreateInstance(srcType);
                    _features.Add(featGdtPersist);
                  }
                  
                  // Enters the Features element, then reads child i into the instance created for
                  // attribute i. The loop stops early if the children run out.
                  xr.Read();
                  for (int i = 0; (i < attrCount) && (xr.NodeType == XmlNodeType.Element); i++)
                  {
                    GdtAnalysis.GdtPersistancePair gdtPersistFeat = featMap[i];
                    gdtPersistFeat.NamedObject = GdtXmlDeSerialize(xr, false, gdtPersistFeat.NamedObject);
                  }
                }
                else
                {
                  // At a nested level, each name is bound to the instance the top level
                  // registered. The first match wins, and an unmatched name keeps its
                  // "type,assembly" string.
                  for (int i = 0;i<attrCount; i++)
                  {
                    GdtAnalysis.GdtPersistancePair featKeyPair = featMap[i];
                    bool found = false;
                    for (int j=0; (!found) && j < _features.Count; j++)
                    {

                      GdtAnalysis.GdtPersistancePair othPair = _features[j];
                      if ((featKeyPair != null) && (othPair != null) && (featKeyPair.Name.CompareTo(othPair.Name) == 0))
                      {
                        found = true;
                        featKeyPair.NamedObject = othPair.NamedObject;
                      }
                    }
                  }
                }
                // Steps past the Features end tag, or past the whole attribute-only element in the
                // nested case.
                xr.Read();
              }
              break;
              //LOAD ANNOTATIONS
            case "Annotations":
              {
                int attrCount = xr.AttributeCount;
                for (int i = 0; i < attrCount; i++)
                {
                  xr.MoveToAttribute(i);
                  string name = xr.Name;
                  string val = xr.Value;
                  annMap.Add(new GdtAnalysis.GdtPersistancePair(name, val));
                }
                if (loadGdtObjects)
                {
                  for (int i=0; i< annMap.Count; i++)
                  {
                    GdtAnalysis.GdtPersistancePair annGdtPersist = annMap[i];
                    string annGdtPersistClass = annGdtPersist.NamedObject as string;
                    string[] splitStrs = annGdtPersistClass.Split(new char[]{','});
                    string typeName = splitStrs[0];
                    string assemblyName = splitStrs[1];
                    Type srcType = ResolvePersistedType(assemblyName, typeName, typeof(GdtAnalysis.GdtObject));
                    annGdtPersist.NamedObject = Activator.CreateInstance(srcType);
                    _annotations.Add(annGdtPersist);
                  }
                  xr.Read();
                  for (int i = 0; (i < attrCount) && (xr.NodeType == XmlNodeType.Element); i++)
                  {
                    GdtAnalysis.GdtPersistancePair gdtPersistAnn = annMap[i];
                    gdtPersistAnn.NamedObject = GdtXmlDeSerialize(xr, false, gdtPersistAnn.NamedObject);
                  }
                }
                else
                {
                  for (int i = 0;i<attrCount; i++)
                  {
                    GdtAnalysis.GdtPersistancePair annKeyPair = annMap[i];
                    bool found = false;
                    for (int j=0; (!found) && j < _annotations.Count; j++)
                    {

                      GdtAnalysis.GdtPersistancePair othPair = _annotations[j];
                      if ((annKeyPair != null) && (othPair != null) && (annKeyPair.Name.CompareTo(othPair.Name) == 0))
                      {
                        found = true;
                        annKeyPair.NamedObject = othPair.NamedObject;
                      }
                    }
                    // Any name not yet found in _annotations defers this object's LoadObject
                    // below.
                    annotationsUnknown |= !found;
                  }
                }
                xr.Read();
              }
              break;
              //LOAD RELATED OBJECTS
            case "RelatedObjects":
              {
                int attrCount = xr.AttributeCount;

                for (int i = 0; i < attrCount; i++)
                {
                  xr.MoveToAttribute(i);
                  string name = xr.Name;
                  string val = xr.Value;
                  // Only the names are kept; each child element names its own type. The values are
                  // filled by position at the loop below, each one a newly created object.
                  objMap.Add(new GdtAnalysis.GdtPersistancePair(name, null));
                }
                xr.Read();
                for (int i = 0; (i < attrCount) && (xr.NodeType == XmlNodeType.Element); i++)
                {
                  GdtAnalysis.GdtPersistancePair keyVal = objMap[i];
                  keyVal.NamedObject = GdtXmlDeSerialize(xr, false, null);
                }
                xr.Read();
              }
              break;
            // An unrecognised element name ends this object's sections without consuming that
            // element.
            default:
              {
                readNext = false;
                breakLoop = true;
              }
              break;
          }
        }

        GdtAnalysis.IGdtPersistance persist = deSerialized as GdtAnalysis.IGdtPersistance;

        if (persist != null && annotationsUnknown)
        {
          // An annotation referenced ahead of the top-level Annotations element (from a feature) is
          // not created yet, so this object is loaded once the top level has read them all.
          _deferredLoads.Add(delegate
          {
            // Runs when the top level empties the queue. Entries still holding a type string are
            // swapped for the registered annotation with the same name, then the object loads from
            // the maps this closure captured.
            foreach (GdtAnalysis.GdtPersistancePair annKeyPair in annMap)
              foreach (GdtAnalysis.GdtPersistancePair othPair in _annotations)
                if (annKeyPair.NamedObject is string && annKeyPair.Name.CompareTo(othPair.Name) == 0) annKeyPair.NamedObject = othPair.NamedObject;
            persist.LoadObject(version, intMap, dblMap, stringMap, featMap, annMap, objMap);
          });
        }
        else if (persist != null)
        {
          // Only the top-level call runs the queue, after all its sections and so all annotations
          // are read, and before its own LoadObject. Deferred objects therefore load in the order
          // they were queued. The top level itself never defers, because annotationsUnknown is set
          // only on the nested path.
          if (loadGdtObjects) _deferredLoads.ForEach(load => load());
          persist.LoadObject(version, intMap, dblMap, stringMap, featMap, annMap, objMap);
        }

        if (readNext)
        {
          xr.Read();
        }
      }
      return deSerialized;
    }

    /// <summary>
    /// Loads the assembly by name and looks up the type. GetType gives null when no such type
    /// exists; the check rejects only a type that exists but is not assignable to requiredType.
    /// </summary>
    private static Type ResolvePersistedType(string assemblyName, string typeName, Type requiredType)
    {
      Assembly assem = Assembly.Load(assemblyName);
      Type srcType = assem.GetType(typeName);
      if (srcType != null && !requiredType.IsAssignableFrom(srcType))
      {
        throw new XmlException("Type '" + typeName + "' is not a " + requiredType.FullName + ".");
      }
      return srcType;
    }

    #region Data Members
    /// <summary>
    /// Top-level features as name and instance pairs, used for lookups by nested objects; non-null
    /// only during a public GdtXmlDeSerialize call.
    /// </summary>
    private GdtAnalysis.GdtPersistancePairCollection _features;
    /// <summary>
    /// Top-level annotations, used the same way as _features and also by deferred loads.
    /// </summary>
    private GdtAnalysis.GdtPersistancePairCollection _annotations;
    /// <summary>
    /// LoadObject calls postponed until the top-level object's sections have all been read.
    /// </summary>
    private System.Collections.Generic.List<Action> _deferredLoads;
    #endregion
  }


}
