/*
 * Contract for the UI language: read and change the current LanguageType, translate keys into
 * text, list every language with its string, and raise LanguageChanged.
 */
using System;
using System.Collections.Generic;

namespace Braratec.Shared.Interfaces
{
    public interface ILanguageService
    {
        // 
        // 摘要: 
        //     获取当前系统选择的语音类型
        LanguageType GetLanguage();

        // 
        // 摘要: 
        //     获取当前KEY值对应的翻译内容
        string GetText(string key);

        // 
        // 摘要: 
        //     改变当前使用的语言
        void SetLanguage(LanguageType languageType);

        // 
        // 摘要: 
        //     返回所有语言
        Dictionary<LanguageType, string> GetAllLanguage();

        // 
        // 摘要: 
        //     语言改变事件
        event EventHandler LanguageChanged;
    }
}
