/*
 * Registers each UI presenter as a singleton bound to the given Noesis view, resolved through its
 * interface.
 */
using CV.MVVM;
using Microsoft.Extensions.DependencyInjection;
using NoesisUnity;

namespace TELTALIA.Coach
{
    public static class UIComponentsRegistration
    {
        /// <summary>The presenters, showing their content in the root view of view.</summary>
        public static IServiceCollection AddUICompponents(this IServiceCollection services, NoesisView view)
        {
            // These presenters are built right here, once, all with the same view; the dialog
            // presenters share one container, so a new dialog replaces the one already shown.
            services.AddSingleton<IWarningDialogPresenter>(new WarningDialogPresenter(view));
            services.AddSingleton<IOptionDialogPresenter>(new OptionDialogPresenter(view));
            services.AddSingleton<ITextInputDialogPresenter>(new TextInputDialogPresenter(view));
            services.AddSingleton<IProgressPresenter>(new ProgressPresenter(view));
            services.AddSingleton<IModalViewPresenter>(new ModalViewPresenter(view));
            services.AddSingleton<IWindowContentPresenter>(new WindowContentPresenter(view));
            services.AddSingleton<ICreatorPresenter>(new CreatorPresenter(view));
            services.AddSingleton<IImagePresenter>(new ImagePresenter(view));
            // PdfPresenter is built by the container on first request.
            services.AddSingleton<IPdfPresenter, PdfPresenter>();
            return services;
        }
    }
}
