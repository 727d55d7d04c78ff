// Stand-in for Blazored.FluentValidation.FluentValidationValidator: validates the EditForm's model with its FluentValidation validator.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace Blazored.FluentValidation;

/// <summary>
/// Put inside an EditForm. On submit it validates the whole model and on a field change it refreshes that field's
/// messages, writing FluentValidation's errors into the EditContext, so OnValidSubmit runs only for a valid model.
/// The validator is the registered IValidator&lt;TModel&gt; or else a concrete validator class for the model type
/// found in the model's assembly or another loaded one.
/// </summary>
public class FluentValidationValidator : ComponentBase, IDisposable
{
    private static readonly ConcurrentDictionary<Type, Type?> ValidatorTypes = new();

    private EditContext? _editContext;
    private ValidationMessageStore? _messages;
    private IValidator? _validator;

    [CascadingParameter] private EditContext? CurrentEditContext { get; set; }

    [Inject] private IServiceProvider Services { get; set; } = default!;

    protected override void OnParametersSet()
    {
        if (CurrentEditContext is null)
        {
            throw new InvalidOperationException($"{nameof(FluentValidationValidator)} needs a cascading EditContext: put it inside an EditForm.");
        }

        if (ReferenceEquals(CurrentEditContext, _editContext))
        {
            return;
        }

        Detach();
        _editContext = CurrentEditContext;
        _messages = new ValidationMessageStore(_editContext);
        _validator = FindValidator(_editContext.Model.GetType());
        _editContext.OnValidationRequested += ValidateModel;
        _editContext.OnFieldChanged += ValidateField;
    }

    public void Dispose()
    {
        Detach();
        GC.SuppressFinalize(this);
    }

    private void ValidateModel(object? sender, ValidationRequestedEventArgs e)
    {
        var errors = Validate();
        _messages!.Clear();
        foreach (var (field, message) in errors)
        {
            _messages.Add(field, message);
        }

        _editContext!.NotifyValidationStateChanged();
    }

    private void ValidateField(object? sender, FieldChangedEventArgs e)
    {
        var errors = Validate();
        _messages!.Clear(e.FieldIdentifier);
        foreach (var (field, message) in errors.Where(error => error.Field.Equals(e.FieldIdentifier)))
        {
            _messages.Add(field, message);
        }

        _editContext!.NotifyValidationStateChanged();
    }

    private List<(FieldIdentifier Field, string Message)> Validate()
    {
        if (_validator is null)
        {
            return [];
        }

        var model = _editContext!.Model;
        ValidationResult result = _validator.Validate(new ValidationContext<object>(model));
        return [.. result.Errors.Select(error => (ToField(model, error.PropertyName), error.ErrorMessage))];
    }

    /// <summary>
    /// Maps a FluentValidation property path such as "Criteria.Name" or "Items[0].Name" to the object that holds the
    /// last property and that property's name. A path that cannot be followed stays on the model as it is.
    /// </summary>
    private static FieldIdentifier ToField(object model, string path)
    {
        object? owner = model;
        var parts = path.Split('.');
        for (var i = 0; i < parts.Length - 1 && owner is not null; i++)
        {
            owner = Step(owner, parts[i]);
        }

        var last = parts[^1];
        var bracket = last.IndexOf('[');
        if (bracket > 0 && owner is not null)
        {
            // An error on a collection element is shown against the collection property.
            last = last[..bracket];
        }

        return owner is not null && !owner.GetType().IsValueType && owner.GetType().GetProperty(last) is not null
            ? new FieldIdentifier(owner, last)
            : new FieldIdentifier(model, path);
    }

    private static object? Step(object owner, string part)
    {
        var bracket = part.IndexOf('[');
        var name = bracket >= 0 ? part[..bracket] : part;
        var value = owner.GetType().GetProperty(name)?.GetValue(owner);
        if (bracket < 0 || value is not IEnumerable items || !int.TryParse(part[(bracket + 1)..^1], out var index))
        {
            return bracket < 0 ? value : null;
        }

        return items is IList list ? (index < list.Count ? list[index] : null) : items.Cast<object?>().ElementAtOrDefault(index);
    }

    private IValidator? FindValidator(Type modelType)
    {
        var validatorInterface = typeof(IValidator<>).MakeGenericType(modelType);
        if (Services.GetService(validatorInterface) is IValidator registered)
        {
            return registered;
        }

        var validatorType = ValidatorTypes.GetOrAdd(modelType, _ =>
            AppDomain.CurrentDomain.GetAssemblies()
                .OrderByDescending(assembly => assembly == modelType.Assembly)
                .SelectMany(LoadableTypes)
                .FirstOrDefault(type => type is { IsAbstract: false, IsGenericTypeDefinition: false }
                    && validatorInterface.IsAssignableFrom(type)
                    && type.GetConstructor(Type.EmptyTypes) is not null));
        return validatorType is null ? null : (IValidator?)Activator.CreateInstance(validatorType);
    }

    private static IEnumerable<Type> LoadableTypes(Assembly assembly)
    {
        try
        {
            return assembly.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.OfType<Type>();
        }
    }

    private void Detach()
    {
        if (_editContext is null)
        {
            return;
        }

        _editContext.OnValidationRequested -= ValidateModel;
        _editContext.OnFieldChanged -= ValidateField;
        _messages!.Clear();
        _editContext.NotifyValidationStateChanged();
        _editContext = null;
    }
}
