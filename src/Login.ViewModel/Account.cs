/*
 * Holds the state of one login account as bindable properties over internal fields. Each setter
 * stores its value and then calls the inherited _notifyPropertyChanged with the property's name.
 * The two enum-backed fields are exposed as plain int, and UserID reads through to the temporary
 * ID whenever the real one is blank.
 */
namespace Login.ViewModel
{
    using Common.ViewModel;
    using Microsoft.FSharp.Core;
    using System;

    /// <summary>登录账户</summary>
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public class Account : BaseViewModel
    {
        /// <summary>访问类型</summary>
        internal AccessMode _accessMode;
        /// <summary>访问URL</summary>
        internal string _accessPointURL;
        /// <summary>用户类型</summary>
        internal AuthType _authType;
        /// <summary>昵称</summary>
        internal string _nickName;
        /// <summary>用户ID</summary>
        internal string _userID;
        /// <summary>临时用户ID</summary>
        internal string _tempUserID;
        /// <summary>企业编号</summary>
        internal string _companyID;
        /// <summary>会话GUID</summary>
        internal FSharpOption<Guid> _sessionGuid;

        /// <summary>用户编号（如果_userID为null或空白, 为_tempUserID）</summary>
        public string UserID
        {
            get
            {
                // Null, empty and whitespace-only values all count as blank, so with _userID = " "
                // and _tempUserID = "t1" the getter returns "t1".
                if (string.IsNullOrWhiteSpace(this._userID))
                {
                    return this._tempUserID;
                }
                return this._userID;
            }
            set
            {
                // Only the real ID is written, so setting a blank value makes later reads return
                // _tempUserID rather than what was set.
                this._userID = value;
                // The call is made on every set, even when the value does not change.
                this._notifyPropertyChanged("UserID");
            }
        }

        /// <summary>访问类型（AccessMode）</summary>
        public int AccessMode
        {
            get { return (int)this._accessMode; }
            set
            {
                // The int is cast to the enum without a range check, so a number outside the
                // defined members is stored as is and comes back unchanged from the getter.
                this._accessMode = (AccessMode)value;
                this._notifyPropertyChanged("AccessMode");
            }
        }

        /// <summary>访问URL</summary>
        public string AccessPointURL
        {
            get { return this._accessPointURL; }
            set
            {
                this._accessPointURL = value;
                this._notifyPropertyChanged("AccessPointURL");
            }
        }

        /// <summary>用户类型（AuthType）</summary>
        public int AuthType
        {
            get { return (int)this._authType; }
            set
            {
                this._authType = (AuthType)value;
                this._notifyPropertyChanged("AuthType");
            }
        }

        /// <summary>昵称</summary>
        public string NickName
        {
            get { return this._nickName; }
            set
            {
                this._nickName = value;
                this._notifyPropertyChanged("NickName");
            }
        }

        /// <summary>临时用户ID</summary>
        public string TempUserID
        {
            // There is no setter, so the temporary ID can change only through the internal field.
            get { return this._tempUserID; }
        }

        /// <summary>企业编号</summary>
        public string CompanyID
        {
            get { return this._companyID; }
            set
            {
                this._companyID = value;
                this._notifyPropertyChanged("CompanyID");
            }
        }

        /// <summary>会话GUID</summary>
        public FSharpOption<Guid> SessionGuid
        {
            get { return this._sessionGuid; }
            set
            {
                // In F# an option's None is represented as null, so this property can hold null to
                // mean no session.
                this._sessionGuid = value;
                this._notifyPropertyChanged("SessionGuid");
            }
        }
    }
}
