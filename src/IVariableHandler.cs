using Telvalor.Techno.Contracts.Handler;

namespace Telvalor.Techno.Shared
{
    /// <summary>
    /// Contract for a handler bound to one variable; Validate and MergeDefinitions can be called
    /// before InitializeAsync.
    /// </summary>
    public interface IVariableHandler
    {
        /// <summary>
        /// Получить имя переменной.
        /// </summary>
        string VariableName { get; }

        /// <summary>
        /// Получить тип хэндлера.
        /// </summary>
        string HandlerKind { get; }

        /// <summary>
        /// Получить имя группы уникальности.
        /// </summary>
        string UniquenessGroupName { get; }

        /// <summary>
        /// Получить параметры хэндлера.
        /// </summary>
        HandlerParam[] HandlerParams { get; }

        /// <summary>
        /// Получить приоритет хэндлера.
        /// </summary>
        int HandlerPriority { get; }

        /// <summary>
        /// Является ли хэндлер виртуальным.
        /// </summary>
        bool IsVirtual { get; }

        /// <summary>
        /// Проверить совместимость дефинишенов.
        /// </summary>
        bool Validate(HandlerDefinition templatedDefinition, HandlerDefinition instancedDefinition);

        /// <summary>
        /// Инициализировать хэндлер.
        /// </summary>
        Task InitializeAsync(HandlerInitializeData data);

        /// <summary>
        /// Изменить значение переменной.
        /// </summary>
        IAsyncEnumerable<IVariableHandlerResult> ProcessVariableValue(ProcessingVariableValue value);

        /// <summary>
        /// Объединить определения из шаблона и инстанции.
        /// </summary>
        HandlerDefinition MergeDefinitions(HandlerDefinition templatedDefinition, HandlerDefinition instancedDefinition);
    }
}
