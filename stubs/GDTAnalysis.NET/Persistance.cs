// Replacement of the core assembly GDTAnalysis.NET (namespace MidaVex.GdtAnalysis), written from this
// library's callers in src/; the maker's assembly is not available. This file: the persistence contract
// and the reflection engine that persists the state of the core objects through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MidaVex.GdtAnalysis
{
	public interface IGdtPersistance
	{
		int GetVersion();
		GdtPersistancePairCollection GetStrings();
		GdtPersistancePairCollection GetIntegers();
		GdtPersistancePairCollection GetDoubles();
		GdtPersistancePairCollection GetFeatures();
		GdtPersistancePairCollection GetAnnotations();
		GdtPersistancePairCollection GetRelatedObjects();
		GdtPersistancePairCollection ReferencedFeatures(GdtPersistancePairCollection current);
		GdtPersistancePairCollection ReferencedAnnotations(GdtPersistancePairCollection current);
		bool LoadObject(int version, GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection relatedobjects);
	}

	public class GdtPersistancePair
	{
		public GdtPersistancePair()
		{
		}

		public GdtPersistancePair(string name, object namedObject)
		{
			Name = name;
			NamedObject = namedObject;
		}

		public string Name { get; set; }

		public object NamedObject { get; set; }
	}

	public class GdtPersistancePairCollection : CollectionBase
	{
		public void Add(GdtPersistancePair pair)
		{
			List.Add(pair);
		}

		public GdtPersistancePair this[int index]
		{
			get { return (GdtPersistancePair)List[index]; }
		}
	}

	/// <summary>
	/// The hooks around a serialization. The core has nothing to prepare or release for it: an object is keyed by its
	/// COM interface pointer, which stays the same while the object lives.
	/// </summary>
	public static class GDTAnalysis
	{
		public static void OnBeforeSerialize()
		{
		}

		public static void OnAfterSerialize()
		{
		}
	}

	/// <summary>
	/// The persisted state of one object as the six pair lists of IGdtPersistance. Every instance field of
	/// the object (its whole class chain) is persisted under its name: bool, int and enum values as
	/// integers, doubles, non-null strings, references to features and annotations as the index of the
	/// referenced object in the feature or annotation list (lists of them as a string of indexes), geometry
	/// objects flattened into their numbers, and other persistable objects as related objects. Fields marked
	/// [NonSerialized], collections of back links (GdtObjectCollection) and other types are not persisted.
	/// A feature or annotation is keyed by its COM IUnknown pointer, as GdtPart keys its own lists.
	/// </summary>
	internal class GdtPersistBag
	{
		public GdtPersistancePairCollection Integers = new GdtPersistancePairCollection();
		public GdtPersistancePairCollection Doubles = new GdtPersistancePairCollection();
		public GdtPersistancePairCollection Strings = new GdtPersistancePairCollection();
		public GdtPersistancePairCollection Features = new GdtPersistancePairCollection();
		public GdtPersistancePairCollection Annotations = new GdtPersistancePairCollection();
		public GdtPersistancePairCollection Related = new GdtPersistancePairCollection();

		public GdtPersistBag()
		{
		}

		public GdtPersistBag(GdtPersistancePairCollection integers, GdtPersistancePairCollection doubles, GdtPersistancePairCollection strings,
			GdtPersistancePairCollection features, GdtPersistancePairCollection annotations, GdtPersistancePairCollection related)
		{
			Integers = integers ?? Integers;
			Doubles = doubles ?? Doubles;
			Strings = strings ?? Strings;
			Features = features ?? Features;
			Annotations = annotations ?? Annotations;
			Related = related ?? Related;
		}

		public static GdtPersistBag Of(object obj)
		{
			GdtPersistBag bag = new GdtPersistBag();
			GdtPersist.Save(obj, "", bag);
			return bag;
		}
	}

	internal static class GdtPersist
	{
		static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, string[]> _names = new Dictionary<Type, string[]>();

		public static string Key(object obj)
		{
			IntPtr ptr = Marshal.GetIUnknownForObject(obj);
			Marshal.Release(ptr);
			return ptr.ToString();
		}

		static void Fields(Type type, out FieldInfo[] fields, out string[] names)
		{
			lock (_fields)
			{
				if (!_fields.TryGetValue(type, out fields))
				{
					List<FieldInfo> list = new List<FieldInfo>();
					List<string> nameList = new List<string>();
					for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
					{
						foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
							string name = f.Name;
							if (name.StartsWith("<")) name = name.Substring(1, name.IndexOf('>') - 1);
							name = name.TrimStart('_');
							if (nameList.Contains(name)) name = t.Name + "." + name;
							list.Add(f);
							nameList.Add(name);
						}
					}
					fields = list.ToArray();
					_fields[type] = fields;
					_names[type] = nameList.ToArray();
				}
				names = _names[type];
			}
		}

		static int IndexOf(GdtPersistancePairCollection list, object obj, bool add)
		{
			for (int ii = 0; ii < list.Count; ii++)
			{
				if (ReferenceEquals(list[ii].NamedObject, obj)) return ii;
			}
			if (!add) return -1;
			list.Add(new GdtPersistancePair(Key(obj), obj));
			return list.Count - 1;
		}

		static bool IsGeometry(Type type)
		{
			return type.IsClass && type.Namespace == "MidaVex.Geometry";
		}

		static Type ListItem(Type type)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(GdtObject).IsAssignableFrom(type.GetGenericArguments()[0]))
				return type.GetGenericArguments()[0];
			return null;
		}

		static GdtPersistancePairCollection RefList(GdtPersistBag bag, Type type)
		{
			return typeof(GdtFeature).IsAssignableFrom(type) ? bag.Features : bag.Annotations;
		}

		/// <summary>writes the fields of obj into bag, each name preceded by prefix; related objects as copies unless copyRelated is false</summary>
		public static void Save(object obj, string prefix, GdtPersistBag bag, bool copyRelated = true)
		{
			FieldInfo[] fields;
			string[] names;
			Fields(obj.GetType(), out fields, out names);
			for (int ii = 0; ii < fields.Length; ii++)
			{
				Type type = fields[ii].FieldType;
				string name = prefix + names[ii];
				object value = fields[ii].GetValue(obj);
				Type item = ListItem(type);

				if (type == typeof(bool))
					bag.Integers.Add(new GdtPersistancePair(name, (bool)value ? 1 : 0));
				else if (type == typeof(int) || type.IsEnum)
					bag.Integers.Add(new GdtPersistancePair(name, Convert.ToInt32(value)));
				else if (type == typeof(double))
					bag.Doubles.Add(new GdtPersistancePair(name, (double)value));
				else if (value == null)
					continue;
				else if (type == typeof(string))
					bag.Strings.Add(new GdtPersistancePair(name, value));
				else if (typeof(GdtObject).IsAssignableFrom(type))
					bag.Integers.Add(new GdtPersistancePair(name, IndexOf(RefList(bag, type), value, true)));
				else if (item != null)
				{
					List<string> indexes = new List<string>();
					foreach (object o in (IList)value) indexes.Add(IndexOf(RefList(bag, item), o, true).ToString());
					bag.Strings.Add(new GdtPersistancePair(name, string.Join(",", indexes.ToArray())));
				}
				else if (IsGeometry(type))
				{
					bag.Integers.Add(new GdtPersistancePair(name, 1));
					Save(value, name + "_", bag);
				}
				else if (typeof(IGdtPersistance).IsAssignableFrom(type))
					bag.Related.Add(new GdtPersistancePair(name, copyRelated ? Copy((IGdtPersistance)value) : value));
			}
		}

		static object Find(GdtPersistancePairCollection list, string name)
		{
			for (int ii = 0; ii < list.Count; ii++)
			{
				if (list[ii] != null && list[ii].Name == name) return list[ii].NamedObject;
			}
			return null;
		}

		static object Reference(GdtPersistancePairCollection list, object index)
		{
			int at = Convert.ToInt32(index);
			return at >= 0 && at < list.Count && list[at] != null ? list[at].NamedObject : null;
		}

		/// <summary>reads the fields of obj back from bag, each name preceded by prefix</summary>
		public static void Load(object obj, string prefix, GdtPersistBag bag)
		{
			FieldInfo[] fields;
			string[] names;
			Fields(obj.GetType(), out fields, out names);
			for (int ii = 0; ii < fields.Length; ii++)
			{
				FieldInfo field = fields[ii];
				Type type = field.FieldType;
				string name = prefix + names[ii];
				Type item = ListItem(type);
				object value;

				if (type == typeof(bool) || type == typeof(int) || type.IsEnum)
				{
					value = Find(bag.Integers, name);
					if (value == null) continue;
					int number = Convert.ToInt32(value);
					field.SetValue(obj, type == typeof(bool) ? (object)(number != 0) : type.IsEnum ? Enum.ToObject(type, number) : number);
				}
				else if (type == typeof(double))
				{
					value = Find(bag.Doubles, name);
					if (value != null) field.SetValue(obj, Convert.ToDouble(value));
				}
				else if (type == typeof(string))
					field.SetValue(obj, Find(bag.Strings, name) as string);
				else if (typeof(GdtObject).IsAssignableFrom(type))
				{
					value = Find(bag.Integers, name);
					value = value == null ? null : Reference(RefList(bag, type), value);
					field.SetValue(obj, type.IsInstanceOfType(value) ? value : null);
				}
				else if (item != null)
				{
					string indexes = Find(bag.Strings, name) as string;
					if (indexes == null) continue;
					IList list = (IList)Activator.CreateInstance(type);
					foreach (string index in indexes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						object o = Reference(RefList(bag, item), index);
						if (item.IsInstanceOfType(o)) list.Add(o);
					}
					field.SetValue(obj, list);
				}
				else if (IsGeometry(type))
				{
					if (Find(bag.Integers, name) == null)
					{
						field.SetValue(obj, null);
						continue;
					}
					value = Activator.CreateInstance(type);
					Load(value, name + "_", bag);
					field.SetValue(obj, value);
				}
				else if (typeof(IGdtPersistance).IsAssignableFrom(type))
				{
					value = Find(bag.Related, name);
					if (value == null || type.IsInstanceOfType(value)) field.SetValue(obj, value);
				}
			}
		}

		/// <summary>the features that the fields of obj refer to, each once, in field order</summary>
		public static List<GdtFeature> Features(object obj)
		{
			List<GdtFeature> features = new List<GdtFeature>();
			FieldInfo[] fields;
			string[] names;
			Fields(obj.GetType(), out fields, out names);
			foreach (FieldInfo field in fields)
			{
				Type item = ListItem(field.FieldType);
				object value = field.GetValue(obj);
				IEnumerable values = typeof(GdtFeature).IsAssignableFrom(field.FieldType) ? new object[] { value }
					: item != null && typeof(GdtFeature).IsAssignableFrom(item) && value != null ? (IEnumerable)value : new object[0];
				foreach (GdtFeature feature in values)
				{
					if (feature != null && !features.Contains(feature)) features.Add(feature);
				}
			}
			return features;
		}

		/// <summary>sets the feature references of obj to null and empties its lists of features</summary>
		public static void ClearFeatures(object obj)
		{
			FieldInfo[] fields;
			string[] names;
			Fields(obj.GetType(), out fields, out names);
			foreach (FieldInfo field in fields)
			{
				Type item = ListItem(field.FieldType);
				if (typeof(GdtFeature).IsAssignableFrom(field.FieldType)) field.SetValue(obj, null);
				else if (item != null && typeof(GdtFeature).IsAssignableFrom(item) && field.GetValue(obj) != null) ((IList)field.GetValue(obj)).Clear();
			}
		}

		/// <summary>a new object of the same type loaded with the state of persist</summary>
		public static IGdtPersistance Copy(IGdtPersistance persist)
		{
			IGdtPersistance copy = (IGdtPersistance)Activator.CreateInstance(persist.GetType());
			copy.LoadObject(persist.GetVersion(), persist.GetIntegers(), persist.GetDoubles(), persist.GetStrings(),
				persist.GetFeatures(), persist.GetAnnotations(), persist.GetRelatedObjects());
			return copy;
		}

		/// <summary>a copy of a geometry object (its state is numbers only)</summary>
		public static T CopyGeometry<T>(T geometry) where T : class
		{
			if (geometry == null) return null;
			T copy = (T)Activator.CreateInstance(geometry.GetType());
			FieldInfo[] fields;
			string[] names;
			Fields(geometry.GetType(), out fields, out names);
			foreach (FieldInfo f in fields) f.SetValue(copy, f.GetValue(geometry));
			return copy;
		}

		/// <summary>the features and annotations that obj refers to directly, its related objects included</summary>
		public static GdtPersistBag References(object obj)
		{
			GdtPersistBag bag = new GdtPersistBag();
			Save(obj, "", bag, false);
			foreach (GdtPersistancePair pair in bag.Related)
			{
				IGdtPersistance related = pair.NamedObject as IGdtPersistance;
				if (related == null) continue;
				foreach (GdtPersistancePair f in related.GetFeatures()) IndexOf(bag.Features, f.NamedObject, true);
				foreach (GdtPersistancePair a in related.GetAnnotations()) IndexOf(bag.Annotations, a.NamedObject, true);
			}
			return bag;
		}

		/// <summary>adds the objects of refs to current, each after the objects that it refers to itself</summary>
		public static GdtPersistancePairCollection AddReferenced(GdtPersistancePairCollection current, GdtPersistancePairCollection refs, bool features)
		{
			if (current == null) current = new GdtPersistancePairCollection();
			foreach (GdtPersistancePair pair in refs)
			{
				if (IndexOf(current, pair.NamedObject, false) >= 0) continue;
				IGdtPersistance persist = pair.NamedObject as IGdtPersistance;
				if (persist != null) current = features ? persist.ReferencedFeatures(current) : persist.ReferencedAnnotations(current);
				if (IndexOf(current, pair.NamedObject, false) < 0) current.Add(new GdtPersistancePair(pair.Name, pair.NamedObject));
			}
			return current;
		}
	}
}
