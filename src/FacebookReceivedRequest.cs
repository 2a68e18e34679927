/*
 * Copies the fields of a received request, given as a Hashtable, into string fields. A field is
 * filled only when its key exists and holds a string. A missing value, a value of another type, or
 * input that is not a Hashtable leaves the empty-string default. Sender id and name come from a
 * nested from table, and the app id from a nested application table.
 */
using UnityEngine;
using System.Collections;

public class FacebookReceivedRequest
{
	public System.String request_id = string.Empty;
	public string message = string.Empty;
	public string creation_time = string.Empty;
	public System.String facebook_request_type = string.Empty;
	public System.String message_data = string.Empty;
	
	public string sender_id = string.Empty;
	public string sender_name = string.Empty;

	public string from_app_id = string.Empty;

	public FacebookReceivedRequest(System.Object request_data)
	{
		if (!(request_data is System.Collections.Hashtable))
			return;
		
		System.Collections.Hashtable request_info = (System.Collections.Hashtable)request_data;
        if (request_info.ContainsKey("id") && request_info["id"] is string)
            request_id = (string)request_info["id"];
		if (request_info.ContainsKey("message") && request_info["message"] is string)
            message = (string)request_info["message"];
		if (request_info.ContainsKey("created_time") && request_info["created_time"] is string)
            creation_time = (string)request_info["created_time"];
		if (request_info.ContainsKey("type") && request_info["type"] is string)
            facebook_request_type = (string)request_info["type"];
		if (request_info.ContainsKey("data") && request_info["data"] is string)
            message_data = (string)request_info["data"];
		
		// Nested tables are read only when they are themselves Hashtables; otherwise the sender
		// fields stay empty.
		if (request_info.ContainsKey("from") && request_info["from"] is System.Collections.Hashtable)
		{
			System.Collections.Hashtable from_info = (System.Collections.Hashtable)request_info["from"];
			if (from_info.ContainsKey("id") && from_info["id"] is string)
				sender_id = (string)from_info["id"];
			if (from_info.ContainsKey("name") && from_info["name"] is string)
				sender_name = (string)from_info["name"];
		}
		
		if (request_info.ContainsKey("application") && request_info["application"] is System.Collections.Hashtable)
		{
			System.Collections.Hashtable application_info = (System.Collections.Hashtable)request_info["application"];
			if (application_info.ContainsKey("id") && application_info["id"] is string)
				from_app_id = (string)application_info["id"];
		}
	}
}
