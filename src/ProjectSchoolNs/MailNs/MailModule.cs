/*
 * Keeps the player's mailbox as a dictionary of mails keyed by id, raising events when mails are
 * added, removed or expire. A minute tick from the time module checks each mail's expiry against
 * the game clock and removes those that are due. Saving writes every mail, including the extra
 * fields of friendly school letters, into archive records. Loading rebuilds the mails from those
 * records without raising the add events.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs.TimeNs;
using FrameworkNs;
using ProjectSchoolNs;
using Framework = FrameworkNs.Framework;
using FrameworkNs.UtilitiesNs;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.OtherForcesNs;

namespace ProjectSchoolNs.MailNs
{
    // 邮件类
    // 每次新建邮件的时候，表示该邮件收到并解锁，不用设置该邮件为已解锁状态
    public class Mail
    {
    	/// <summary>
    	/// Set once in the constructor and used as the dictionary key, so the module holds at most
    	/// one mail per Id.
    	/// </summary>
    	public long Id { get; }  // 邮件ID
    	/// <summary>
    	/// Compared with the game clock's DateTime.Ticks in OnMinuteUpdate, so a non-negative value
    	/// is an absolute tick count, not a duration.
    	/// </summary>
    	public long Expiration { get; set; } // 邮件在读取时的过期日期//如果这个邮件永不过期，则这个赋值为负数
    	public string Title { get; set; } // 邮件主题
    	public string Content { get; set; } // 邮件内容
    	public Mail(long id)
    	{
    		// A non-positive id, such as 0 for a brand-new mail, is replaced by a fresh unique id;
    		// a positive id, such as one read back from a save, is kept as is.
    		this.Id = id <= 0 ? Utilities.NewUniqueLongId() : id;
    		// New mails default to never expiring; a caller sets Expiration afterwards to make one
    		// timed.
    		this.Expiration = -1;
    	}
    }

    public class MailModule : Module<MailModule>, IGameMinuteUpdate, IArchiveableModule
    {
    	[Serializable]
    	[ArchiveDataIdentity("Mail.Mails")]
    	class MailArchiveData : ArchiveData
    	{
    		public List<MailPO> Mails = new List<MailPO>();
    	}

    	/// <summary>
    	/// A saved mail; a rival school's letter keeps its school and dialogue key.
    	/// </summary>
    	[Serializable]
    	class MailPO
    	{
    		public long Id;
    		public long Expiration;
    		public string Title;
    		public string Content;
    		public bool IsFriendlySchoolMail;
    		public long FriendlySchoolId;
    		public string Key;
    	}

    	/// <summary>
    	/// The only live store of mails; adding, removing, expiry and saving all read or write it.
    	/// </summary>
    	private Dictionary<long, Mail> mails = new Dictionary<long, Mail>();
    	
    	
    	/// <summary>
    	/// Scratch list reused on every tick to collect expired mails, because the dictionary
    	/// cannot be changed while it is being enumerated.
    	/// </summary>
    	private List<Mail> removeMailList = new List<Mail>();
    	
    	public System.Action OnMailClear;
    	public event System.Action OnMailChanged;
    	
    	public event MailEvent OnAddMail;
    	
    	public event MailEvent OnRemoveMail;
    	
    	public event MailEvent OnMailExpired;
    	
    	public IReadOnlyCollection<Mail> Mails => this.mails.Values;
    	
    	protected override void OnStart()
    	{
    		base.OnStart();
    		// Minute ticks drive expiry; this registration is undone in OnStop.
    		TimeModule.Instance.RegisterMinuteUpdate(this);
    	}
    	
    	protected override void OnStop()
    	{
    		TimeModule.Instance.UnregisterMinuteUpdate(this);
    		base.OnStop();
    	}
    	
    	
    	void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
    	{
    		// Cleared first, so a null or new archive leaves an empty mailbox instead of mails
    		// from the previous session.
    		mails.Clear();
    		if (archiveContext == null || archiveContext.IsNewArchive) return;
    		// Restored without the add events: OtherForcesModule rebuilds the reminders of the shown letters on its own load.
    		foreach (var po in archiveContext.GetData<MailArchiveData>().Mails)
    		{
    			// The saved flag picks the subtype: a friendly school mail gets back its school id
    			// and key, and other mails get only the shared fields.
    			Mail mail = po.IsFriendlySchoolMail ? new FriendlySchoolMail(po.Id, po.FriendlySchoolId) { key = po.Key } : new Mail(po.Id);
    			mail.Expiration = po.Expiration;
    			mail.Title = po.Title;
    			mail.Content = po.Content;
    			// The indexer is used, so a repeated Id in the save overwrites the earlier entry
    			// instead of throwing.
    			mails[mail.Id] = mail;
    		}
    	}

    	void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
    	{
    		var data = archiveContext.GetData<MailArchiveData>();
    		// Cleared so the archive holds exactly the current mails and nothing from an earlier
    		// save.
    		data.Mails.Clear();
    		foreach (var mail in mails.Values)
    		{
    			var fsm = mail as FriendlySchoolMail;
    			// Plain mails are stored with IsFriendlySchoolMail false, FriendlySchoolId 0 and a
    			// null Key.
    			data.Mails.Add(new MailPO { Id = mail.Id, Expiration = mail.Expiration, Title = mail.Title, Content = mail.Content, IsFriendlySchoolMail = fsm != null, FriendlySchoolId = fsm?.FriendlySchoolId ?? 0, Key = fsm?.key });
    		}
    	}

    	public bool TryGetMail<T>(long mailId, out T mail) where T : Mail
    	{
    		// Returns false both when the id is absent and when the stored mail is not of type T.
    		if (mails.TryGetValue(mailId, out var m) && m is T res)
    		{
    			mail = res;
    			return true;
    		}
    		mail = default(T);
    		return false;
    	}
    	
    	/// <summary>
    	/// 从后台添加邮件
    	/// </summary>
    	/// <param name="mail"></param>
    	/// <returns>返回mail的id</returns>
    	public long AddMail(Mail mail)
    	{
    		// On a duplicate Id the mail already stored stays, and the id is returned with no
    		// sound and no events.
    		if (!mails.TryAdd(mail.Id, mail))
    		{
    			return mail.Id;
    		}
    		Singleton<AudioNs.AudioManager>.Instance.PlayOneShot("event:/UI/Main/NewLetterGet");
    		OnAddMail?.Invoke(mail);
    		OnMailChanged?.Invoke();
    		return mail.Id;
    	}
    	
    	
    	/// <summary>
    	/// 根据邮件id将一封邮件从后台移除
    	/// </summary>
    	public void RemoveMail(long mailId)
    	{
    		if(!mails.TryGetValue(mailId, out var needRemove))
    		{
    			return;
    		}
    		// 移除邮件
    		RemoveMail(needRemove);
    	}
    	
    	/// <summary>
    	/// 从后台移除一封邮件
    	/// </summary>
    	/// <param name="mail"></param>
    	public void RemoveMail(Mail mail)
    	{
    		// Removal goes by Id; an unknown Id returns with no events, and OnRemoveMail receives
    		// the object passed in.
    		if (!mails.Remove(mail.Id))
    		{
    			return;
    		}
    		OnRemoveMail?.Invoke(mail);
    		OnMailChanged?.Invoke();
    	}
    	public void OnMinuteUpdate(GameUpdateArgs args)
    	{
    		removeMailList.Clear();
    		long time = args.DateTime.Ticks;
    		foreach (var (_, mail) in mails)
    		{
    			// A negative value means the mail never expires.
    			if(mail.Expiration < 0L) continue;
    			// Because the test is <=, a mail with Expiration 1000 expires on the tick whose
    			// time is exactly 1000.
    			if(mail.Expiration <= time)
    			{
    				removeMailList.Add(mail);
    			}
    		}
    		
    		// With nothing due, no events fire this minute.
    		if(removeMailList.Count <= 0)
    		{
    			return;
    		}
    		
    		for (int i = 0; i < removeMailList.Count; i++)
    		{
    			var removeMail = removeMailList[i];
    			// If a handler of these events has already removed a listed mail, Remove returns
    			// false and that mail's events are not raised.
    			if (mails.Remove(removeMail.Id))
    			{
    				OnMailExpired?.Invoke(removeMail);
    				OnRemoveMail?.Invoke(removeMail);
    			}
    		}
    		
    		// Raised once per tick, however many mails expired.
    		OnMailChanged?.Invoke();
    	}
    }
}
