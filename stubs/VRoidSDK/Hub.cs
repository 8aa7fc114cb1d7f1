// Stand-in for VRoid Hub and its sign-in (VRoidSDK): the hub serves the .vrm files of one local folder, and a typed code signs the user in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VRM;

namespace VRoidSDK
{
    public class AuthenticateMetaData
    {
    }

    public class SDKConfiguration : UnityEngine.Object
    {
        public AuthenticateMetaData AuthenticateMetaData = new AuthenticateMetaData();
    }

    public class Authentication
    {
        public static Authentication Instance { get; } = new Authentication();

        internal bool SignedIn;

        /// <summary>Nobody is signed in when the app starts.</summary>
        public void Init(AuthenticateMetaData metaData) => SignedIn = false;

        public void AuthorizeWithExistAccount(Action<bool> onAuthorized, Action<Exception> onError) => onAuthorized(SignedIn);
    }

    public class BrowserAuthorize : MonoBehaviour
    {
        Action<bool> onAuthorized;

        public static BrowserAuthorize GenerateInstance(SDKConfiguration configuration) =>
            new GameObject("BrowserAuthorize").AddComponent<BrowserAuthorize>();

        public void OpenBrowser(Action<bool> onAuthorized)
        {
            this.onAuthorized = onAuthorized;
            // No browser is opened, unlike the SDK; sign-in finishes only when RegisterCode is
            // called, and any non-empty code counts as signed in rather than being checked by the
            // hub.
            Debug.Log("VRoid Hub: sign in on the hub's authorization page in a browser, then type the code it shows");
        }

        public void RegisterCode(string code)
        {
            Authentication.Instance.SignedIn = !string.IsNullOrEmpty(code);
            onAuthorized?.Invoke(Authentication.Instance.SignedIn);
        }
    }

    public static class HubApi
    {
        /// <summary>The hub's folder: the setting VROIDHUB_FOLDER, else VRoidHub in the working directory.</summary>
        internal static string Folder => Environment.GetEnvironmentVariable("VROIDHUB_FOLDER") ?? Path.Combine(Directory.GetCurrentDirectory(), "VRoidHub");

        internal static string PathOf(string id) => Path.Combine(Folder, id + ".vrm");

        /// <summary>The hearted models, at most count of them, answered in the next frame.</summary>
        public static void GetHearts(int count, Action<List<CharacterModel>> onSuccess, Action<ApiErrorFormat> onError)
        {
            Engine.NextFrame(() =>
            {
                if (!Authentication.Instance.SignedIn)
                {
                    onError(new ApiErrorFormat { code = "UNAUTHORIZED", message = "not signed in" });
                    return;
                }
                var models = new List<CharacterModel>();
                foreach (string file in Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.vrm").OrderBy(f => f).Take(count) : new string[0])
                {
                    var context = new VRMImporterContext();
                    context.ParseGlb(File.ReadAllBytes(file));
                    VRMMetaObject meta = context.ReadMeta();
                    // Several licence fields share one VRM meta value here (both commercial-use
                    // fields, and modification with redistribution), whereas VRoid Hub keeps a
                    // separate setting for each.
                    models.Add(new CharacterModel
                    {
                        id = Path.GetFileNameWithoutExtension(file),
                        name = meta.Title,
                        character = new Character { name = meta.Author },
                        license = new CharacterLicense
                        {
                            characterization_allowed_user = meta.AllowedUser.ToString(),
                            violent_expression = meta.ViolentUssage.ToString(),
                            sexual_expression = meta.SexualUssage.ToString(),
                            corporate_commercial_use = meta.CommercialUssage.ToString(),
                            personal_commercial_use = meta.CommercialUssage.ToString(),
                            modification = meta.LicenseName,
                            redistribution = meta.LicenseName,
                            credit = meta.Author,
                        },
                    });
                }
                onSuccess(models);
            });
        }
    }

    public class HubModelDeserializer
    {
        public static HubModelDeserializer Instance { get; } = new HubModelDeserializer();

        /// <summary>Downloads the model over two frames, reporting progress, then loads it; an unknown id is an error.</summary>
        public void LoadCharacterAsync(string id, Action<GameObject> onLoaded, Action<float> onProgress, Action<Exception> onError)
        {
            if (!File.Exists(HubApi.PathOf(id)))
            {
                Engine.NextFrame(() => onError(new FileNotFoundException("VRoid Hub has no model " + id)));
                return;
            }
            Engine.NextFrame(() =>
            {
                onProgress(0.5f);
                Engine.NextFrame(() =>
                {
                    onProgress(1f);
                    var context = new VRMImporterContext();
                    context.ParseGlb(File.ReadAllBytes(HubApi.PathOf(id)));
                    context.LoadAsync(_ =>
                    {
                        context.ShowMeshes();
                        onLoaded(context.Root);
                    }, onError);
                });
            });
        }
    }
}
