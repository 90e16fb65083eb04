using System.Net.Http.Headers;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Tests.SecretServer;
using Dratanor.ConnectionManager.Tests.Storage;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>The access request job: a Secret Server secret that requires approval, requested, approved by another user, opened.</summary>
    [Collection("Mvx.IoCProvider")]
    public class AccessRequestTests
    {
        [Fact]
        public async Task RequestsAccessWithReasonAndTimeRangeAndOpensTheSecretOnceApproved()
        {
            using var server = new StandInServer();
            using var host = await HostPlatform.StartAsync();
            var mode = await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
            mode.ApplicationMode = ApplicationMode.Local;
            mode.StorageMode = DataFormatType.EncryptedJson;
            mode.DataFolder = host.Settings.AppDataFolder;
            mode.NextCommand.Execute();
            var create = await host.Views.WaitFor<CreateStorageDialogViewModel>();
            create.SetPasswordCommand.Execute(StorageHost.Password("Access#Pass1"));
            create.SetConfirmPasswordCommand.Execute(StorageHost.Password("Access#Pass1"));
            create.CreateStorageCommand.Execute();
            var created = await host.Views.WaitFor<NotifyDialogViewModel>();
            created.ConfirmCommand.Execute();
            await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
            var repository = host.Resolve<ISecretRepositoriesProvider>().CreateRepository(SecretServerHost.Repository(server.Url));
            var secrets = host.Resolve<ISecretServerSecretManager>();
            var secret = new SecretServerSecret { Id = "402", Name = "pay01 payroll admin", SecretRepositoryId = repository.Id };

            // the explorer's Connect: the secret requires approval, the request dialog asks for the reason and the time range
            var refused = secrets.AccessSecretWizard(secret);
            var request = await host.Views.WaitFor<SecretAccessRequestDialogViewModel>();
            request.Comment = "payroll run";
            request.TimeRange = TimeRange.OneHour;
            request.SubmitCommand.Execute();
            // sent: the request waits for approval, the user is told so and the secret stays closed
            (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm != created)).ConfirmCommand.Execute();
            await Assert.ThrowsAsync<OperationCanceledException>(() => refused.WaitAsync(TimeSpan.FromSeconds(30)));

            // a second user sees the pending request and approves it
            using var http = new HttpClient { BaseAddress = new Uri(server.Url) };
            var token = JObject.Parse(await (await http.PostAsync("oauth2/token", new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["grant_type"] = "password", ["username"] = "asmith", ["password"] = "Spring-2026!"
            }))).Content.ReadAsStringAsync());
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)token["access_token"]);
            var stored = (JObject)Assert.Single(JArray.Parse(await http.GetStringAsync("api/v1/secrets/402/accessrequests")));
            var approval = await http.PostAsync("api/v1/secrets/accessrequests/actions", new StringContent(
                new JObject { ["secretAccessRequestId"] = stored["secretAccessRequestId"], ["status"] = "Approved" }.ToString(), System.Text.Encoding.UTF8, "application/json"));

            // approved: the secret opens in its RDP session
            await host.Resolve<ISessionManager>().CreateSession(await secrets.AccessSecretWizard(secret).WaitAsync(TimeSpan.FromSeconds(30)));
            var rdp = await host.Views.WaitFor<SecretServerRdpSessionViewModel>();

            Assert.Equal("Pending", (string)stored["status"]);
            Assert.Equal("payroll run", (string)stored["requestComment"]);
            Assert.Equal(TimeSpan.FromHours(1), (DateTime)stored["expirationDate"] - (DateTime)stored["startDate"]);
            Assert.True(approval.IsSuccessStatusCode);
            Assert.Equal(("pay01.corp.example.test", "payadmin", "Pay-Pa88!"), (rdp.RdpSecret.ComputerName, rdp.RdpSecret.UserName, rdp.RdpSecret.Password.GetPlainText()));
            Assert.Single(host.Views.Shown.OfType<SecretAccessRequestDialogViewModel>());
        }
    }
}
