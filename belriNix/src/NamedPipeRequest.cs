/*
 * Base for requests that are sent over the named pipe and expect a reply. Send wraps the
 * subclass's CreateMessage output in a message element with a unique id and registers the request
 * under that id. InvokeCallback later matches a reply's id to that request and hands the reply to
 * its HandleResponse.
 */
using System;
using System.Xml;

namespace belriNix
{
	public abstract class NamedPipeRequest
	{
        private static int messageNum;

		public abstract XmlNode CreateMessage();
		
		public abstract void HandleResponse(XmlNode response);
		
		public void Send()
		{
			try
			{
				XmlNode message = CreateMessage();

				string messageId = Guid.NewGuid().ToString() + messageNum.ToString();
				
				// The request is registered before sending, so a reply that arrives at once can
				// already be matched.
				NamedPipeMessageCollection.AddMessage(messageId, this);
				
				XmlDocument messageDoc = new XmlDocument();
				XmlElement topNode = messageDoc.CreateElement("message");
				
				XmlAttribute messageIdAttribute = messageDoc.CreateAttribute("id");
				messageIdAttribute.Value = messageId;
				topNode.Attributes.Append(messageIdAttribute);
				// Setting InnerXml re-parses the subclass's markup into messageDoc, because nodes
				// from another document cannot be appended directly.
				topNode.InnerXml = message.OuterXml;
				
				NamedPipeManager.Send(topNode.OuterXml);
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
		}

		public static bool InvokeCallback(XmlNode messageNode)
		{
			Log.Debug("NamedPipeRequest.InvokeCallback(" + messageNode.OuterXml + ")");
						
			bool foundRequest = false;
			
			try
			{
				// The id is read from the first child of the given node, which is the reply's
				// message element.
				if(messageNode.FirstChild != null &&
					messageNode.FirstChild.Attributes["id"] != null)
				{
					string messageId = messageNode.FirstChild.Attributes["id"].Value;
				
					if(!String.IsNullOrEmpty(messageId) &&
						NamedPipeMessageCollection.MessageExists(messageId))
					{
						NamedPipeRequest callbackReq = NamedPipeMessageCollection.GetMessage(messageId);
						
						// Handler errors are logged here, so the request still counts as found.
						try
						{
							callbackReq.HandleResponse(messageNode.FirstChild);
						}
						catch (Exception e)
						{
							Log.Exception(e);
						}
						
						foundRequest = true;
					}
				}
			}
			catch(Exception e)
			{
				Log.Exception(e);
			}
			
			return foundRequest;
		}

		/// <summary>
		/// Nodes are created by parentDoc because AppendChild accepts only nodes owned by the same
		/// document.
		/// </summary>
		public static XmlElement AddChildElement(XmlDocument parentDoc, XmlNode parentElem, string tagName)
		{
			XmlElement newElem = parentDoc.CreateElement(tagName);
			parentElem.AppendChild(newElem);
			return newElem;
		}
		
		public static XmlElement AddChildElement(XmlDocument parentDoc, XmlNode parentElem, string tagName, string tagText)
		{
			XmlElement newElem = parentDoc.CreateElement(tagName);
			XmlText newText = parentDoc.CreateTextNode(tagText);
			
			newElem.AppendChild(newText);
			parentElem.AppendChild(newElem);
			return newElem;
		}
	}
}
