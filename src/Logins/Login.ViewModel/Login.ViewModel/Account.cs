namespace Login.ViewModel
{
    using Common.ViewModel;
    using Login.ClientInstance;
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
                if (string.IsNullOrWhiteSpace(this._userID))
                {
                    return this._tempUserID;
                }
                return this._userID;
            }
        }
    }
}
