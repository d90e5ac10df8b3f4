/*
 * Builds and sends one e-mail from properties that a COM client sets on a Mail object, then
 * reports problems through ErrorDescription. The caller fills in the properties in any order and
 * calls Send, which picks one of two paths. System.Web.Mail with CDO configuration fields is used
 * when SSL is on, implicit SSL is requested and explicit SSL is not; otherwise System.Net.Mail's
 * SmtpClient is used. Both paths read the same private fields, split semicolon-separated lists,
 * map integer codes to library enums, and catch exceptions, appending their text to one shared
 * error string. The _Mail interface fixes the dispatch ids that late-bound COM callers use.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.IO;
using System.Runtime.InteropServices;

namespace ObleLor
{
/// <summary>
/// COM-visible class with no generated class interface, so COM clients reach its members only
/// through _Mail and its DispIds; the ProgId is the name used to create it late-bound.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[ProgId("ObleLor.Mail")]
[Guid("32B70F5E-83C5-47d8-AB8E-A3914D9A32C9")]
public class Mail : _Mail
{
	/// <summary>
	/// Integer code read only by SendWithNetMail: 0 None, 1 Never, 2 Delay, 3 OnFailure, 4
	/// OnSuccess, and any other value is treated as Never.
	/// </summary>
	private int deliverynotification;
	/// <summary>
	/// Read only on the SmtpClient path: 0 Network, 1 PickupDirectoryFromIis, 2
	/// SpecifiedPickupDirectory, and any other value gives Network.
	/// </summary>
	private int deliverymethod;
    /// <summary>
    /// These three flags together decide the send path in Send; enableSSL alone also sets SSL on
    /// the path that is taken.
    /// </summary>
    private bool enableSSL;
    private bool useimplicitSSL;
    private bool useexplicitSSL;
	private bool isbodyhtml;
	/// <summary>
	/// Empty means no server: both paths record an error, and the SmtpClient path never creates a
	/// client, so nothing is sent.
	/// </summary>
	private string smtpserver="";
	/// <summary>
	/// On the SmtpClient path, 25 and 0 both lead to the host-only constructor; the web path passes
	/// the value as it is.
	/// </summary>
	private int smtpserverport=25;
	private string dispositionnotificationto="";
	private string from="";
	private string displayname="";
	private string to="";
	private string subject="";
	private string body="";
    private bool usedefaultcredentials=true;
    private string usercredential="";
    private string passwordcredential="";
	/// <summary>
	/// Semicolon-separated file paths; each entry is trimmed and skipped if no file exists at that
	/// path.
	/// </summary>
	private string attachments="";
    /// <summary>
    /// Grows by ';'-joined messages from AddError; no member clears it, so errors from earlier Send
    /// calls remain in it.
    /// </summary>
    private string errordescription="";
    /// <summary>
    /// Fallback address: it replaces each invalid To, Cc or Bcc entry on the SmtpClient path, and
    /// it becomes the notification header when DispositionNotificationTo fails CheckEMail.
    /// </summary>
    private string alternateemailaddress="";
	/// <summary>
	/// 0 Low, 1 Normal, 2 High; any other value gives Normal on both paths.
	/// </summary>
	private int priority=1;
	private string cc="";
	private string bcc="";
	/// <summary>
	/// 1 adds the sender to Bcc, 2 adds the sender to Cc, and any other value adds no copy.
	/// </summary>
	private short saveacopy=1;
	/// <summary>
	/// Held in seconds; SendWithNetMail multiplies it by 1000 for SmtpClient.Timeout, so the
	/// default of 20 becomes 20000 ms.
	/// </summary>
	private int timeout=20;
	public Mail()
	{
	
	}
	//*********************************************************************************
	//SMTPServer
	public string SMTPServer
	{
		get{return smtpserver;}
		set{smtpserver=value;}
	}
	//*********************************************************************************
	//SmtpServerPort
	public int SmtpServerPort
	{
		get{return smtpserverport;}
		set{smtpserverport=value;}
	}
	//*********************************************************************************
	//DispositionNotificationTo	
	public string DispositionNotificationTo
	{
		get{return dispositionnotificationto;}
		set{dispositionnotificationto=value;}
	}
	//*********************************************************************************
	//DeliveryNotification
	public int DeliveryNotification
	{
		get{return deliverynotification;}
		set{deliverynotification=value;}
	}
	//*********************************************************************************
	//DeliveryMethod
	public int DeliveryMethod 
	{
		get{return deliverymethod;}
		set{deliverymethod=value;}
	}	
	//*********************************************************************************
	//From
	public string From 
	{
		get{return from;}
		set{from=value;}
	}	
	//*********************************************************************************
	//DisplayName
	public string DisplayName 
	{
		get{return displayname;}
		set{displayname=value;}
	}
	//*********************************************************************************
	//To
	public string To 
	{
		get{return to;}
		set{to=value;}
	}	
	//*********************************************************************************
	//Subject
	public string Subject
	{
		get{return subject;}
		set{subject=value;}
	}
	//*********************************************************************************
	//Body	
	public string Body
	{
		get{return body;}
		set{body=value;}
	}
	//*********************************************************************************
	//UseDefaultCredential
	public bool UseDefaultCredentials
	{
		get{return usedefaultcredentials;}
		set{usedefaultcredentials=value;}
	}
    //*********************************************************************************
	//UserCredential
	public string UserCredential
	{
		get{return usercredential;}
		set{usercredential=value;}
	}
    //*********************************************************************************
	//PasswordCredential
	public string PasswordCredential
	{
		get{return passwordcredential;}
		set{passwordcredential=value;}
	}
	//*********************************************************************************
	//Attachments
	public string Attachments
	{
		get{return attachments;}
		set{attachments=value;}
	}
	//*********************************************************************************
	//ErrorDescription
	public string ErrorDescription
	{
		// Read-only to callers; only AddError writes the field behind it.
		get{return errordescription;}
	}
	//*********************************************************************************
	//AlternateEMailAddress
	public string AlternateEMailAddress
	{
		get{return alternateemailaddress;}
		set{alternateemailaddress=value;}
	}
	//*********************************************************************************
	//Priority
	public int Priority 
	{
		get{return priority;}
		set{priority=value;}
	}
	//*********************************************************************************
	//Cc
	public string Cc 
	{
		get{return cc;}
		set{cc=value;}
	}
	//*********************************************************************************
	//Bcc	
	public string Bcc 
	{
		get{return bcc;}
		set{bcc=value;}
	}
	//*********************************************************************************
	//IsBodyHtml
	public bool IsBodyHtml 
	{
		get{return isbodyhtml;}
		set{isbodyhtml=value;}
	}
	//*********************************************************************************
	//SaveACopy
	public short SaveACopy
	{
		get{return saveacopy;}
		set{saveacopy=value;}
	}
	//*********************************************************************************
	//Timeout
	public int Timeout
	{
		get{return timeout;}
		// Values outside 1 to 999 are ignored and the previous timeout is kept; for example,
		// setting 0 or 1000 leaves the default 20.
		set{if(value> 0 && value<1000)
            {timeout=value;}}
	}
	//*********************************************************************************
	//Send
	public void Send()
	{
        // Example: EnableSSL true, UseImplicitSSL true and UseExplicitSSL false take the
        // System.Web.Mail path; every other combination, including all three true, uses
        // SmtpClient.
        if (enableSSL && useimplicitSSL && !useexplicitSSL)
            SendWithWebMail();
        else
            SendWithNetMail();
	}
    /// <summary>
    /// Invio mediante Net Mail
    /// </summary>
	private void SendWithNetMail() 
	{
        // Declared outside the try so that finally can dispose the message; client stays null when
        // no server is set, and sending is then skipped.
        SmtpClient client = null;
        MailMessage message = null;
		try
		{
			if(smtpserver=="")
			{AddError("Specificare il server SMTP");}
			else
            {
                // 25 is SmtpClient's default port, so 0 and 25 share the host-only constructor.
                if(smtpserverport!=0 && smtpserverport!=25)
                {client=new SmtpClient(smtpserver,smtpserverport);}
                else
                {client=new SmtpClient(smtpserver);}
            }

			
			// The message is built even after a missing-server error, so the later checks still
			// add their own errors to errordescription.
			message=new MailMessage();
			// The header value comes from DispositionNotificationTo if it passes CheckEMail, else
			// from AlternateEMailAddress, and otherwise no header is added.
			if(CheckEMail(dispositionnotificationto))
				{message.Headers.Add("Disposition-notification-to",dispositionnotificationto);} 
			else if (CheckEMail(alternateemailaddress))
                    {message.Headers.Add("Disposition-notification-to",alternateemailaddress);}   

            //DeliveryNotification
			switch(deliverynotification)
			{
				case 0:
					message.DeliveryNotificationOptions=DeliveryNotificationOptions.None;
					break;
				case 1:
					message.DeliveryNotificationOptions=DeliveryNotificationOptions.Never;
					break;
				case 2:
					message.DeliveryNotificationOptions=DeliveryNotificationOptions.Delay;
					break;
				case 3:
					message.DeliveryNotificationOptions=DeliveryNotificationOptions.OnFailure;
					break;
				case 4:
					message.DeliveryNotificationOptions=DeliveryNotificationOptions.OnSuccess;
					break;
				default:
					message.DeliveryNotificationOptions=DeliveryNotificationOptions.Never;
					break;
			}
			
			//From
			if(CheckEMail(from))
			{
			    // The display name is used only when it is non-empty; an invalid From records an
			    // error, and building continues without a sender.
			    if(displayname!="")
				{message.From=new MailAddress(from,displayname);} 
				else
				{message.From=new MailAddress(from);} 
			}
			else
			{AddError("L'indirizzo e-mail del mittente è errato");}			

			//To
            if(to=="")
                {AddError("Indicare l'indirizzo e-mail del destinatario");}			
			foreach(string destinatario in to.Split(';'))
			{
                if(CheckEMail(destinatario))
				    message.To.Add(destinatario.Trim());
                else if (CheckEMail(alternateemailaddress))
				{message.To.Add(alternateemailaddress);}
			}
			
			//Cc
			if(cc!=null && cc!="")
				{
				// Same per-entry rule as for To: valid entries are trimmed and added, and invalid
				// ones fall back to the alternate address.
				foreach(string copia in cc.Split(';'))
			        {
                    if(CheckEMail(copia))
				        message.CC.Add(copia.Trim());
                    else if (CheckEMail(alternateemailaddress))
				    {message.CC.Add(alternateemailaddress);}
			        }
			    }
			
			//Bcc
			if(bcc!=null && bcc!="")
				{
				foreach(string copiaNC in bcc.Split(';'))
				{
                if(CheckEMail(copiaNC))
				    message.Bcc.Add(copiaNC.Trim());
                else if (CheckEMail(alternateemailaddress))
				{message.Bcc.Add(alternateemailaddress);}
				}
			}

			//Salvataggio copia
			switch(saveacopy)
			{
				// Adds the sender's own trimmed address so the sender receives a copy; Bcc keeps
				// that copy hidden from the other recipients.
				case 1:
					message.Bcc.Add(from.Trim());
					break;
				case 2:
					message.CC.Add(from.Trim());
					break;
			}
			
			//Subject
			message.Subject=subject;
		
			//Body
			message.Body=body;
			
			//IsBodyHtml
			if(isbodyhtml)
			{
				message.IsBodyHtml=true;
			}
			else
			{
				message.IsBodyHtml=false;
			}
				
			//Priority
			switch(priority)
			{
				case 0:
					message.Priority=MailPriority.Low;
					break;
				case 1:
					message.Priority=MailPriority.Normal;
					break;
				case 2:
					message.Priority=MailPriority.High;
					break;
				default:
					message.Priority=MailPriority.Normal;
					break;
			}
			
			//Allegati
			if(attachments.Trim()!="")
			{
				// Entries are trimmed before the existence check, so "a.pdf; b.pdf" finds both
				// files; missing files are skipped without an error.
				foreach(string allegato in attachments.Split(';'))
				{
					if(System.IO.File.Exists(allegato.Trim()))
					{
						Attachment data=new Attachment(allegato.Trim());
						message.Attachments.Add(data);	
					}
				}
			}
			
            // A null client means no server was given; the message is then disposed without being
            // sent.
            if (client!=null)
            {
                // With default credentials off, the user and password strings are sent as a
                // NetworkCredential; otherwise the process's default credentials are used.
                if(usedefaultcredentials==false)
			    {
				NetworkCredential secureuser=new NetworkCredential(usercredential,passwordcredential);
				client.UseDefaultCredentials=false;
				client.Credentials=secureuser;
                }
                else
                {client.UseDefaultCredentials=true;}
                //EnableSsl
                client.EnableSsl=enableSSL;
                //DeliveryMethod
			    switch(deliverymethod)
			    {
				    case 0:
					    client.DeliveryMethod=SmtpDeliveryMethod.Network;
					    break;
				    case 1:
					    client.DeliveryMethod=SmtpDeliveryMethod.PickupDirectoryFromIis;
					    break;
				    case 2:
                        client.DeliveryMethod=SmtpDeliveryMethod.SpecifiedPickupDirectory;
					    break;
				    default:
					    client.DeliveryMethod=SmtpDeliveryMethod.Network;
					    break;
			    }

			    //Timeout
			    client.Timeout=Timeout * 1000;

			    //Invio mail
			    client.Send(message);
                
            }

		}
		catch(Exception e)
		{
			// message is still null when the SmtpClient constructor threw.
			AddError(e.Message + "\r\nDestinatario: " + to + "\r\nOggetto: " + (message != null ? message.Subject : ""));
		}
		finally
		{
			// Disposing the MailMessage also disposes its Attachment objects, releasing the files
			// they opened.
			if(message!=null) {message.Dispose();}
		}
	}
    /// <summary>
    /// Invio mediante Web Mail
    /// </summary>
    private void SendWithWebMail()
    {
        // This path uses the System.Web.Mail API, which passes server, port, authentication and
        // SSL settings to CDO as named Fields entries.
        System.Web.Mail.MailMessage message = null;
        try
        {
            // Created before the server check, so the catch can read message.Subject after a later
            // failure.
            message = new System.Web.Mail.MailMessage();
            if (smtpserver == "")
            { AddError("Specificare il server SMTP"); }
            else
            {
                // Server and port go in as configuration fields; here the port is not checked for
                // 0 or 25.
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserver", smtpserver);
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpserverport", smtpserverport);
            }
            
            //DeliveryNotification (Non supportato da WebMail)
            if (CheckEMail(dispositionnotificationto))
            { message.Headers.Add("Disposition-notification-to", dispositionnotificationto); }
            else if (CheckEMail(alternateemailaddress))
            { message.Headers.Add("Disposition-notification-to", alternateemailaddress); }

            //From
            if (CheckEMail(from))
            {
                if (displayname != "")
                { message.From = "\"" + displayname + "\" <" + from + ">"; }
                else
                { message.From = from; }
            }
            else
            { AddError("L'indirizzo e-mail del mittente è errato"); }			

            //To
            if (to == "")
            { AddError("Indicare l'indirizzo e-mail del destinatario"); }
            else
            { message.To = to; }
			
            //Cc
            if (cc != null && cc != "")
            { message.Cc = cc; }

            //Bcc
            if (bcc != null && bcc != "")
            { message.Bcc = bcc; }

            //Salvataggio copia
            switch (saveacopy)
            {
                case 1:
                    // The ';' is only added when Bcc already holds addresses.
                    if (message.Bcc != "") { message.Bcc += ";"; }
                    message.Bcc += from;
                    break;
                case 2:
                    if (message.Cc != "") { message.Cc += ";"; }
                    message.Cc += from;
                    break;
            }
			
            //Subject
            message.Subject = subject;

            //Body
            message.Body = body;
			
            //IsBodyHtml
            if (isbodyhtml)
            { message.BodyFormat = System.Web.Mail.MailFormat.Html; }
            else
            { message.BodyFormat = System.Web.Mail.MailFormat.Text; }
            
            //Priority
            switch (priority)
            {
                case 0:
                    message.Priority = System.Web.Mail.MailPriority.Low;
                    break;
                case 1:
                    message.Priority = System.Web.Mail.MailPriority.Normal;
                    break;
                case 2:
                    message.Priority = System.Web.Mail.MailPriority.High;
                    break;
                default:
                    message.Priority = System.Web.Mail.MailPriority.Normal;
                    break;
            }
			
            //Allegati
            if (attachments.Trim() != "")
            {
                foreach (string allegato in attachments.Split(';'))
                {
                    if (System.IO.File.Exists(allegato.Trim()))
                    { 
                    System.Web.Mail.MailAttachment data = new System.Web.Mail.MailAttachment(allegato.Trim());
                    message.Attachments.Add(data);
                    }
                }
            }
			
            // A field value of "1" asks CDO to authenticate with the given user name and password,
            // and "0" sends without authentication.
            if (!usedefaultcredentials)
            {
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", usercredential);
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", passwordcredential);
            }
            else
            {
                message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "0");
            }
            //E' il valore predefinito, non è necessario specificare questo campo
            message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusing", "2");

            if (enableSSL)
            { message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "true"); }
            else
            { message.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpusessl", "false"); }

			//Invio mail
			System.Web.Mail.SmtpMail.SmtpServer=smtpserver;
            // Sends through the static SmtpMail class, whose SmtpServer was just set to the same
            // host as the per-message field.
            System.Web.Mail.SmtpMail.Send(message);
               
        }
        catch (Exception e)
        {
            // message is null only if its constructor failed, and then this line throws.
            AddError(e.Message + "\r\nDestinatario: " + to + "\r\nOggetto: " + message.Subject);
        }
        finally
        {
            // Forces a full collection and waits for pending finalizers before the method returns,
            // so finalizable objects left over from the send are finalized within this call.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }
	//***************************************************************************************
	//EnableSSL
	public bool EnableSSL
	{
		get{return enableSSL;}
		set{enableSSL=value;}
	}
    //***************************************************************************************
    //UseImplicitSSL
    public bool UseImplicitSSL
    { 
        get {return useimplicitSSL;}
        set {useimplicitSSL=value;}
    }
    //***************************************************************************************
    //UseExplicitSSL
    public bool UseExplicitSSL
    { 
        get {return useexplicitSSL;}
        set {useexplicitSSL=value;}
    }
    
    /// <summary>
    /// AddError
    /// Aggiunge un errore alla collezione
    /// </summary>
    private void AddError(string error)
    {
        // Joins messages with ';'; for example, two errors give "first;second".
        if (errordescription != "") { errordescription += ";"; }
        errordescription += error;
    }
    /// <summary>
    /// CheckEMail
    /// </summary>
    private bool CheckEMail(string EMail)
    {
        bool valid = false;
        if (EMail != "" && EMail.IndexOf("@") > 0 && EMail.IndexOf(".", EMail.IndexOf("@")) > 0)
        { valid = true; }

        return valid;
    }
}
/// <summary>
/// IDispatch-only interface for late-bound COM clients; its DispId values are the numbers those
/// clients call by, so changing them changes what existing callers reach.
/// </summary>
[ComVisible(true)]
[Guid("29C8E385-9674-4c7d-C63F-9340513E16D3")]
[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
public interface _Mail
{
	[DispId(1)]
		string SMTPServer
	{get; set;}
	[DispId(2)]
	string DispositionNotificationTo
	{get; set;}
	[DispId(3)]
	int DeliveryNotification
	{get; set;}
	[DispId(4)]
	int DeliveryMethod
	{get; set;}
	[DispId(5)]
	string From 
	{get; set;}
	[DispId(6)]
	string DisplayName 
	{get; set;}
	[DispId(7)]
	string To 
	{get; set;}
	[DispId(8)]
	string Subject
	{get; set;}
	[DispId(9)]
	string Body
	{get; set;}
	[DispId(10)]
	bool UseDefaultCredentials
	{get; set;}
    [DispId(11)]
	string UserCredential
	{get; set;}
	[DispId(12)]
	string PasswordCredential
	{get; set;}
	[DispId(13)]
	string Attachments
	{get; set;}
	[DispId(14)]
		string ErrorDescription
	{get;}
	[DispId(15)]
	string AlternateEMailAddress
	{get; set;}
	[DispId(16)]
	int SmtpServerPort
	{get; set;}
	[DispId(17)]
	int Priority 
	{get; set;}
	[DispId(18)]
	string Cc 
	{get; set;}
	[DispId(19)]
	string Bcc 
	{get; set;}
	[DispId(20)]
	bool IsBodyHtml 
	{get; set;}
	[DispId(21)]
	short SaveACopy 
	{get; set;}
		/// <summary>
		/// Send takes no arguments and returns nothing; callers read ErrorDescription afterwards to
		/// learn whether anything failed.
		/// </summary>
		[DispId(22)]
		void Send();
	[DispId(23)]
	bool EnableSSL 
	{get; set;}
	[DispId(24)]
	bool UseImplicitSSL 
	{get; set;}
	[DispId(25)]
	int Timeout
	{get; set;}
	[DispId(26)]
	bool UseExplicitSSL 
	{get; set;}
}
}
