/*
 * Configures MvvmCross JSON localization. The base builder receives two fixed strings and a
 * JsonDictionaryTextProvider. ResourceFiles picks the text files by scanning the assembly's
 * creatable types and adds three fixed names, using each name as both key and file.
 * GetResourceFilePath maps a folder and file to a resource path, falling back to the first listed
 * locale folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using A;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.ViewModels;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Plugin.JsonLocalization;

namespace Dratanor.ConnectionManager.Core.Localization;

public class TextProviderBuilder : MvxTextProviderBuilder
{
    /// <summary>
    /// Locale folders that GetResourceFilePath checks; the first entry is also the fallback folder.
    /// </summary>
    private string[] _otherLocalizationFolders =
    {
        c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7602),
        c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7613)
    };

    public TextProviderBuilder() : base(
        c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7451),
        c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7622),
        new JsonDictionaryTextProvider(true))
    {
    }

    protected override IDictionary<string, string> ResourceFiles
    {
        get
        {
            // IsSubclassOf matches only the closed ViewModelBase<DummyRequest>, not other type
            // arguments; two scanned types sharing a short name in different namespaces would make
            // ToDictionary throw.
            var viewModelTextFiles = GetType().GetTypeInfo().Assembly
                .CreatableTypes()
                .Where(type =>
                    type.Name.EndsWith(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(18371))
                    || (type.Name.EndsWith(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(18402)) && type.IsSubclassOf(typeof(ViewModelBase<DummyRequest>)))
                    || type.Name == c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(18421)
                    || type.Name == c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(146)
                    || type.Name == c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(18456)
                    || type.Name == c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(18495)
                    || type.Name == c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(18558))
                .ToDictionary(type => type.Name, type => type.Name);

            // add other files (those not inheritng from base view model)
            viewModelTextFiles[c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7502)] = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7502);
            // Indexer assignment replaces an existing key instead of throwing, so these names may
            // overlap scanned types.
            viewModelTextFiles[c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7566)] = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7566);
            viewModelTextFiles[c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7539)] = c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7539);

            return viewModelTextFiles;
        }
    }

    /// <summary>
    /// Only listed folders reach the existence check, which uses the IMvxResourceLoader resolved
    /// from the IoC container; unlisted folders go straight to the fallback.
    /// </summary>
    protected override string GetResourceFilePath(string whichLocalizationFolder, string whichFile)
    {
        // a locale without its text file falls back to the default locale's file
        if (_otherLocalizationFolders.Contains(whichLocalizationFolder)
            && Mvx.IoCProvider.Resolve<IMvxResourceLoader>().ResourceExists(base.GetResourceFilePath(whichLocalizationFolder, whichFile)))
        {
            return base.GetResourceFilePath(whichLocalizationFolder, whichFile);
        }

        return base.GetResourceFilePath(c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(7602), whichFile);
    }

    /// <summary>
    /// Walks from parentType up its base chain, comparing each generic definition (or non-generic
    /// type) with thisType; e.g. ViewModelBase&lt;&gt; matches a type deriving from
    /// ViewModelBase&lt;X&gt;. Returns false on reaching object or null.
    /// </summary>
    private bool IsOfGenericType(Type thisType, Type parentType)
    {
        while (parentType != null && parentType != typeof(object))
        {
            var cur = parentType.IsGenericType
                ? parentType.GetGenericTypeDefinition()
                : parentType;
            if (thisType == cur)
            {
                return true;
            }

            parentType = parentType.BaseType;
        }

        return false;
    }
}
