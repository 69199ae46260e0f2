/*
 * Builds a single shared list of strings from this class's own public static string properties
 * that carry the private marker attribute, using reflection when the static instance is created.
 * Each marked getter runs once at that point, so its value is captured then. A property whose
 * getter throws is skipped, and any failure in the scan itself leaves the list empty or partial.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ActivationClient
{
	public class AttributedStringList : List<string>
	{
		private AttributedStringList()
		{
			try
			{
				Type stringType = typeof(string);
				Type attributeType = typeof(ListItemAttribute);
				PropertyInfo[] properties = typeof(AttributedStringList).GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public);

				foreach (PropertyInfo property in properties)
				{
					try
					{
						if (property.PropertyType == stringType)
						{
							object[] attributes = property.GetCustomAttributes(attributeType, false);
							if (attributes != null && attributes.Length > 0)
								Add((string)property.GetValue(null, null));
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		private static AttributedStringList instance = new AttributedStringList();

		public static AttributedStringList Instance
		{
			get
			{
				return instance;
			}
		}

		[ListItem]
		public static string AttributedItem
		{
			get
			{
				return StringResources.DecodeString(4573);
			}
		}

		[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
		private sealed class ListItemAttribute : Attribute
		{
		}
	}
}
