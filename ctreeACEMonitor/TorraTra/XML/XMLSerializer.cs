using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Serialization;

namespace TorraTra.XML
{
	/// <summary>
	/// This class contains a means of loading and saving c-treeACEMonitor server info
	/// to and from an XML based document.
	/// </summary>
	public class XMLSerializer
	{
		/// <summary>
		/// Both are kept open between calls so a document can be prepared and then filled in. Close
		/// must be called to finish and release the file.
		/// </summary>
		private XmlWriter textWriter;
		private XmlReader textReader;

		/// <summary>
		/// Constructor
		/// </summary>
		public XMLSerializer()
		{
			
		}
        
		/// <summary>
		/// Loads an object from an xml based document file
		/// </summary>
		/// <param name="ObjectType">The type of the object you are loading from the file</param>
		/// <param name="XMLFilePathName">The complete path and name of the xml file</param>
		/// <returns>The object you loaded</returns>
		public virtual object Load(Type ObjectType, string XMLFilePathName)
		{
			this.LoadFromDocumentFormat(XMLFilePathName, null);
			return this.LoadObject(ObjectType);			
		}		

		/// <summary>
		/// Loads a c-treeACEMonitor server info object from the file
		/// </summary>
		/// <param name="ObjectType">The type of the object being loaded</param>
		/// <returns>A c-treeACEMonitor server info object object loaded from xml file</returns>
		public object LoadObject(Type ObjectType)
		{	
			XmlSerializer Serializer = new XmlSerializer(ObjectType);
			// Reads from wherever the reader now sits, so LoadFromDocumentFormat must run first,
			// and ObjectType must match the saved root type or deserialization throws.
			return Serializer.Deserialize(this.textReader);
		}

		/// <summary>
		/// Prepares the XmlReader for reading the document
		/// </summary>
		private void LoadFromDocumentFormat(string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder)
		{
			if (isolatedStorageFolder == null)
			{
				textReader = XmlReader.Create(XMLFilePathName);
			}
			else
			{
				textReader = XmlReader.Create(XMLFilePathName);
			}
			// Consumes the <c-treeACEServerMonitor> start tag written by SaveToDocumentFormat,
			// leaving the reader on the saved object's own element so that LoadObject can
			// deserialize it.
			this.textReader.ReadStartElement();       
		}
     
		/// <summary>
		/// Closes the serialization resources.
		/// </summary>
		public void Close()
		{
			if (textWriter != null)
				textWriter.Close();

			if (textReader != null)
				textReader.Close();  
		}

		/// <summary>
		/// Saves a c-treeACEMonitor server object to an xml based documetn file
		/// </summary>
		/// <param name="ObjectToSave">The c-treeACEMonitor server object to save</param>
		/// <param name="XMLFilePathName">The complete path and name of the file to save to</param>
		/// <returns>Whether the document was prepared successfully</returns>
		public virtual bool Save(object ObjectToSave, string XMLFilePathName)
		{			
			// The writer must be created before SaveObject writes into it. The file is left open
			// until Close.
			bool success = SaveToDocumentFormat(XMLFilePathName, null);
			this.SaveObject(ObjectToSave);
			return success;		
		}
		
		/// <summary>
		/// Saves the object to the XML file.
		/// </summary>
		/// <param name="ObjectToSave">The c-treeACEMonitor server object to save</param>
		public void SaveObject(object ObjectToSave)
		{
			XmlSerializer Serializer = new XmlSerializer(ObjectToSave.GetType());
			Serializer.Serialize(this.textWriter, ObjectToSave);
		}

		/// <summary>
		/// Saves a c-treeACEMonitor server object to an xml based documetn file
		/// </summary>
		/// <param name="XMLFilePathName">The complete path and name of the file to save to</param>
		/// <param name="isolatedStorageFolder">If the caller is using isolated storage, then the isolated storage to use</param>
		/// <returns>Whether the document was prepared successfully</returns>
		private bool SaveToDocumentFormat(string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// The serializer's output sits inside the root element, so the only declaration would
			// be the one at the top of the file, and that is turned off here.
			settings.OmitXmlDeclaration = true;
			settings.NewLineOnAttributes = true;

			if (isolatedStorageFolder == null)
			{
				this.textWriter = XmlWriter.Create(XMLFilePathName, settings);
			}
			else
			{
				this.textWriter = XmlWriter.Create(XMLFilePathName, settings);
			}
			// Wraps the object in a fixed root element. Load reads past this tag first, so files
			// written without it will not load. The end tag is only written when Close shuts the
			// writer.
			this.textWriter.WriteStartElement("c-treeACEServerMonitor"); 
			return true;
		}

		/// <summary>
		/// Saves a c-treeACEMonitor server entry to a document file.
		/// </summary>
		/// <param name="ObjectToSave">The c-treeACEMonitor server object to save</param>
		/// <param name="XMLFilePathName">The complete path and name of the file to save to</param>
		/// <param name="isolatedStorageFolder">If the caller is using isolated storage, then the isolated storage to use</param>
		/// <returns>Whether the file saved successfully</returns>
		private bool SaveToBinaryFormat(object ObjectToSave, string XMLFilePathName, IsolatedStorageFile isolatedStorageFolder)
		{
			FileStream stream = null;
			bool binarySerializationSuccessful = false;

			try
			{
				XmlSerializer formatter = new XmlSerializer(ObjectToSave.GetType());

				if (isolatedStorageFolder == null)
				{
					stream = new FileStream(XMLFilePathName, FileMode.Create);
				}
				else
				{
					// IsolatedStorageFileStream derives from FileStream, so one variable holds
					// either kind of stream.
					stream = new IsolatedStorageFileStream(XMLFilePathName, FileMode.Create, isolatedStorageFolder);
				}

				formatter.Serialize(stream, ObjectToSave);
				binarySerializationSuccessful = true;
			}
			finally
			{
				// Closes the file even when serialization throws. The exception still propagates,
				// so the method returns true or throws.
				if (stream != null)
					stream.Close();
			}

			return binarySerializationSuccessful;
		}
	}
}
