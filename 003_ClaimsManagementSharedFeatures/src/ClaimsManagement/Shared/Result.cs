/*
 * Represents success or failure as values in four struct shapes: Result carries only the outcome,
 * Result<T> adds a success payload, Result<TSuccess, TError> carries one payload per side, and
 * VoidResult<T> carries only an error payload. And and Map run their delegate only on success and
 * otherwise pass the error along, Or and MapError act only on error, and Match picks one branch,
 * with async variants awaiting the delegate instead. WithValue, WithError, Erase and EraseError
 * convert between the shapes by adding or dropping payloads. A default-initialised instance reads
 * as an error, since its flag starts false.
 */
namespace ClaimsManagement.Shared;

/// <summary>
/// The flag has a private setter and the constructor is private, so instances come only from
/// Success, Error or default, and default is an error.
/// </summary>
public struct Result
{
	private Result(bool isSuccess)
		=> IsSuccess = isSuccess;

	public bool IsSuccess { get; private set; }

	public static Result Success()
		=> new(true);

	public static Result Error()
		=> new(false);

	public bool IsError => !IsSuccess;

	/// <summary>
	/// On error the payload is dropped, and the Result&lt;T&gt; is an error with a default Payload;
	/// on success it wraps payload.
	/// </summary>
	public Result<T> WithValue<T>(T payload)
		=> Map(() => payload);

	public VoidResult<T> WithError<T>(T payload)
		=> MapError(() => payload);

	/// <summary>
	/// Success().WithValueOrError(5, "x") goes through WithValue to Result&lt;int&gt;.Success(5),
	/// whose WithError keeps 5; Error() gives Result&lt;int&gt;.Error(), and WithError then builds
	/// an error holding "x".
	/// </summary>
	public Result<TSuccess, TError> WithValueOrError<TSuccess, TError>(TSuccess payload, TError error)
		=> WithValue(payload).WithError(error);

	public Result<T> Map<T>(Func<T> op)
		=> IsSuccess
			? Result<T>.Success(op())
			: Result<T>.Error();

	public async Task<Result<T>> AsyncMap<T>(Func<Task<T>> op)
		=> IsSuccess
			? Result<T>.Success(await op())
			: Result<T>.Error();

	public VoidResult<T> MapError<T>(Func<T> op)
		=> !IsSuccess
			? VoidResult<T>.Error(op())
			: VoidResult<T>.Success();

	/// <summary>
	/// The argument is already evaluated by the caller, so its work runs even when this result is
	/// an error; the Func overload defers it.
	/// </summary>
	public Result And(Result res)
		=> And(() => res);

	public Result And(Func<Result> op)
		=> !IsSuccess
			? Error()
			: op();

	public async Task<Result> AsyncAnd(Func<Task<Result>> op)
		=> IsSuccess
			? await op()
			: Error();

	public Result Or(Result res)
		=> Or(() => res);

	public Result Or(Func<Result> op)
		=> !IsSuccess
			? op()
			: Success();

	/// <summary>
	/// This overload is named Or like its sync overloads, so a lambda returning Task&lt;Result&gt;
	/// selects it; the fallback is awaited only on error.
	/// </summary>
	public async Task<Result> Or(Func<Task<Result>> op)
		=> IsSuccess
			? Success()
			: await op();
}

/// <summary>
/// IsSuccess and Payload have public setters, so unlike the two-payload shape this value can change
/// after creation. An error built here holds default(T) as Payload, which is null for reference
/// types.
/// </summary>
public struct Result<T>
{
	private Result(bool isSuccess)
	{
		IsSuccess = isSuccess;
		Payload = default!;
	}

	private Result(bool isSuccess, T payload)
	{
		IsSuccess = isSuccess;
		Payload = payload;
	}

	public bool IsSuccess { get; set; }

	public bool IsError => !IsSuccess;

	public T Payload { get; set; }

	public static Result<T> Success(T payload)
		=> new(true, payload);

	public static Result<T> Error()
		=> new(false);

	public bool IsSuccessAnd(Func<T, bool> op)
		=> IsSuccess && op(Payload);

	public async Task<bool> AsyncIsSuccessAnd(Func<T, Task<bool>> op)
		=> IsSuccess && await op(Payload);

	/// <summary>
	/// It is built on And, so an error passes through and op is never called.
	/// </summary>
	public Result<TNew> Map<TNew>(Func<T, TNew> op)
		=> And(v => Result<TNew>.Success(op(v)));

	public Task<Result<TNew>> AsyncMap<TNew>(Func<T, Task<TNew>> op)
		=> AsyncAnd(async v => Result<TNew>.Success(await op(v)));

	public Result<T, TError> WithError<TError>(TError error)
		=> MapError(() => error);

	public Result Erase()
		=> IsSuccess
			? Result.Success()
			: Result.Error();

	/// <summary>
	/// On success the payload is carried across and op is not called; on error op supplies the new
	/// error value.
	/// </summary>
	public Result<T, TError> MapError<TError>(Func<TError> op)
		=> !IsSuccess
			? Result<T, TError>.Error(op())
			: Result<T, TError>.Success(Payload);

	public async Task<Result<T, TError>> AsyncMapError<TError>(Func<Task<TError>> op)
		=> IsSuccess
			? Result<T, TError>.Success(Payload)
			: Result<T, TError>.Error(await op());

	/// <summary>
	/// On success the result passed in is returned as it is, so this payload is discarded; on error
	/// a fresh error is returned.
	/// </summary>
	public Result<TNew> And<TNew>(Result<TNew> res)
		=> !IsSuccess
			? Result<TNew>.Error()
			: res;

	public Result<TNew> And<TNew>(Func<T, Result<TNew>> op)
		=> !IsSuccess
			? Result<TNew>.Error()
			: op(Payload);

	public async Task<Result<TNew>> AsyncAnd<TNew>(Func<T, Task<Result<TNew>>> op)
		=> IsSuccess
			? await op(Payload)
			: Result<TNew>.Error();

	public async Task<Result> AsyncAnd(Func<T, Task<Result>> op)
		=> IsSuccess
			? await op(Payload)
			: Result.Error();

	public TNew MapOr<TNew>(TNew defaultValue, Func<T, TNew> op)
		=> MapOr(() => defaultValue, op);

	/// <summary>
	/// defaultValue() runs on both branches, because Or takes an already built result. For
	/// Success(2).MapOr(() =&gt; 0, x =&gt; x * 10), Map gives Success(20), Or keeps it, and the
	/// result is 20; on error Map gives Error(), Or returns Success(0), and the result is 0.
	/// </summary>
	public TNew MapOr<TNew>(Func<TNew> defaultValue, Func<T, TNew> op)
		=> Map(op)
			.Or(Result<TNew>.Success(defaultValue()))
			.Payload;

	public async Task<TNew> AsyncMapOr<TNew>(TNew defaultValue, Func<T, Task<TNew>> op)
		=> (await AsyncMap(op))
			.Or(Result<TNew>.Success(defaultValue))
			.Payload;

	/// <summary>
	/// The fallback is awaited after op has been awaited or skipped, and it is awaited on success
	/// too.
	/// </summary>
	public async Task<TNew> AsyncMapOr<TNew>(Func<Task<TNew>> defaultValue, Func<T, Task<TNew>> op)
		=> (await AsyncMap(op))
			.Or(Result<TNew>.Success(await defaultValue()))
			.Payload;

	public Result<T> Or(Result<T> res)
		=> !IsSuccess
			? res
			: Result<T>.Success(Payload);

	public Result<T> Or(Func<Result<T>> op)
		=> !IsSuccess
			? op()
			: Result<T>.Success(Payload);

	public async Task<Result<T>> AsyncOr(Func<Task<Result<T>>> op)
		=> IsSuccess
			? Result<T>.Success(Payload)
			: await op();

	/// <summary>
	/// An outer error becomes an error; an outer success returns the inner result unchanged, which
	/// may itself be an error.
	/// </summary>
	public static Result<T> Flatten(Result<Result<T>> res)
		=> res.IsSuccess
			? res.Payload
			: Result<T>.Error();

	public TResult Match<TResult>(Func<T, TResult> onSuccess, Func<TResult> onError)
		=> IsSuccess
			? onSuccess(Payload)
			: onError();

	public void Match(Action<T> onSuccess, Action onError)
	{
		if (IsSuccess)
			onSuccess(Payload);
		else
			onError();
	}

	public async Task<TResult> AsyncMatch<TResult>(Func<T, Task<TResult>> onSuccess, Func<Task<TResult>> onError)
		=> IsSuccess
			? await onSuccess(Payload)
			: await onError();

	public async Task AsyncMatch(Func<T, Task> onSuccess, Func<Task> onError)
	{
		if (IsSuccess)
			await onSuccess(Payload);
		else
			await onError();
	}
}

/// <summary>
/// The properties are read-only, so the state is fixed once built. If TSuccess and TError are the
/// same type, the two constructors have identical parameters, so Success and Error are the calls to
/// use.
/// </summary>
public struct Result<TSuccess, TError>
{
	public Result(bool isSuccess, TSuccess payload)
	{
		IsSuccess = isSuccess;
		Payload = payload;
		ErrorPayload = default!;
	}

	public Result(bool isSuccess, TError errorPayload)
	{
		IsSuccess = isSuccess;
		Payload = default!;
		ErrorPayload = errorPayload;
	}

	public readonly bool IsSuccess { get; }
	public bool IsError => !IsSuccess;

	public readonly TSuccess Payload { get; }
	public readonly TError ErrorPayload { get; }

	public static Result<TSuccess, TError> Success(TSuccess payload)
		=> new(true, payload);

	public static Result<TSuccess, TError> Error(TError payload)
		=> new(false, payload);

	public bool IsSuccessAnd(Func<TSuccess, bool> op)
		=> IsSuccess && op(Payload);

	public async Task<bool> AsyncIsSuccessAnd(Func<TSuccess, Task<bool>> op)
		=> IsSuccess && await op(Payload);

	public bool IsErrorAnd(Func<TError, bool> op)
		=> IsError && op(ErrorPayload);

	public async Task<bool> AsyncIsErrorAnd(Func<TError, Task<bool>> op)
		=> IsError && await op(ErrorPayload);

	/// <summary>
	/// ErrorPayload is dropped; Erase uses this step before dropping the success payload too.
	/// </summary>
	public Result<TSuccess> EraseError()
		=> IsSuccess
			? Result<TSuccess>.Success(Payload)
			: Result<TSuccess>.Error();

	public Result Erase()
		=> EraseError().Erase();

	public Result<TNew, TError> Map<TNew>(Func<TSuccess, TNew> op)
		=> And(v => Result<TNew, TError>.Success(op(v)));

	/// <summary>
	/// Runs op for its side effect on success and keeps the error payload on failure.
	/// </summary>
	public VoidResult<TError> Map(Action<TSuccess> op)
		=> And(v =>
		{
			op(v);
			return VoidResult<TError>.Success();
		});

	public Task<Result<TNew, TError>> AsyncMap<TNew>(Func<TSuccess, Task<TNew>> op)
		=> AsyncAnd(async v => Result<TNew, TError>.Success(await op(v)));

	public Result<TSuccess, TNew> MapError<TNew>(Func<TError, TNew> op)
		=> !IsSuccess
			? Result<TSuccess, TNew>.Error(op(ErrorPayload))
			: Result<TSuccess, TNew>.Success(Payload);

	public async Task<Result<TSuccess, TNew>> AsyncMapError<TNew>(Func<TError, Task<TNew>> op)
		=> IsSuccess
			? Result<TSuccess, TNew>.Success(Payload)
			: Result<TSuccess, TNew>.Error(await op(ErrorPayload));

	/// <summary>
	/// On success the passed result replaces this one and Payload is discarded; on error this
	/// ErrorPayload is kept and res is ignored.
	/// </summary>
	public Result<TNew, TError> And<TNew>(Result<TNew, TError> res)
		=> And(_ => res);

	public Result<TNew, TError> And<TNew>(Func<TSuccess, Result<TNew, TError>> op)
		=> !IsSuccess
			? Result<TNew, TError>.Error(ErrorPayload)
			: op(Payload);

	public VoidResult<TError> And(Func<TSuccess, VoidResult<TError>> op)
		=> !IsSuccess
			? VoidResult<TError>.Error(ErrorPayload)
			: op(Payload);

	public async Task<Result<TNew, TError>> AsyncAnd<TNew>(Func<TSuccess, Task<Result<TNew, TError>>> op)
		=> IsSuccess
			? await op(Payload)
			: Result<TNew, TError>.Error(ErrorPayload);

	public async Task<VoidResult<TError>> AsyncAnd(Func<TSuccess, Task<VoidResult<TError>>> op)
		=> IsSuccess
			? await op(Payload)
			: VoidResult<TError>.Error(ErrorPayload);

	// Necessary to erase TError; a type parameter with no constraints exerts no inference pressure on the Result<TSuccess>
	public async Task<Result> AsyncAnd(Func<TSuccess, Task<Result>> op)
		=> IsSuccess
			? await op(Payload)
			: Result.Error();

	/// <summary>
	/// defaultValue is used only when Map yields an error. Error("e").MapOr(0, f) gets an error
	/// from Map, Or returns Success(0), and the result is 0; Success(3) with f = x =&gt; x + 1
	/// gives 4.
	/// </summary>
	public TNew MapOr<TNew>(TNew defaultValue, Func<TSuccess, TNew> op)
		=> Map(op)
			.Or<TError>(Result<TNew, TError>.Success(defaultValue))
			.Payload;

	/// <summary>
	/// defaultValue() is invoked before Or, on success as well as on error.
	/// </summary>
	public TNew MapOr<TNew>(Func<TNew> defaultValue, Func<TSuccess, TNew> op)
		=> Map(op)
			.Or<TError>(Result<TNew, TError>.Success(defaultValue()))
			.Payload;

	public async Task<TNew> AsyncMapOr<TNew>(TNew defaultValue, Func<TSuccess, Task<TNew>> op)
		=> (await AsyncMap(op))
			.Or<TError>(Result<TNew, TError>.Success(defaultValue))
			.Payload;

	public async Task<TNew> AsyncMapOr<TNew>(Func<Task<TNew>> defaultValue, Func<TSuccess, Task<TNew>> op)
		=> (await AsyncMap(op))
			.Or<TError>(Result<TNew, TError>.Success(await defaultValue()))
			.Payload;

	/// <summary>
	/// On error res is returned whatever its state, which lets the error type change; on success
	/// Payload moves into the new type.
	/// </summary>
	public Result<TSuccess, TNew> Or<TNew>(Result<TSuccess, TNew> res)
		=> !IsSuccess
			? res
			: Result<TSuccess, TNew>.Success(Payload);

	/// <summary>
	/// The fallback receives the current error, so it can recover from it or rewrite it.
	/// </summary>
	public Result<TSuccess, TNew> Or<TNew>(Func<TError, Result<TSuccess, TNew>> op)
		=> !IsSuccess
			? op(ErrorPayload)
			: Result<TSuccess, TNew>.Success(Payload);

	public async Task<Result<TSuccess, TNew>> AsyncOr<TNew>(Func<TError, Task<Result<TSuccess, TNew>>> op)
		=> IsSuccess
			? Result<TSuccess, TNew>.Success(Payload)
			: await op(ErrorPayload);

	/// <summary>
	/// An outer error keeps its own ErrorPayload; an outer success returns the inner result as it
	/// is.
	/// </summary>
	public static Result<TSuccess, TError> Flatten(Result<Result<TSuccess, TError>, TError> res)
		=> res.IsSuccess
			? res.Payload
			: Result<TSuccess, TError>.Error(res.ErrorPayload);

	public TFinal Match<TFinal>(Func<TSuccess, TFinal> onSuccess, Func<TError, TFinal> onError)
		=> IsSuccess
			? onSuccess(Payload)
			: onError(ErrorPayload);

	public async Task<TFinal> AsyncMatch<TFinal>(Func<TSuccess, Task<TFinal>> onSuccess, Func<TError, Task<TFinal>> onError)
		=> IsSuccess
			? await onSuccess(Payload)
			: await onError(ErrorPayload);
}

/// <summary>
/// Here T is the error type: Payload holds the error and is default(T) on success.
/// </summary>
public struct VoidResult<T>
{
	private VoidResult(bool isSuccess)
	{
		IsSuccess = isSuccess;
		Payload = default!;
	}

	private VoidResult(bool isSuccess, T payload)
	{
		IsSuccess = isSuccess;
		Payload = payload;
	}

	public bool IsSuccess { get; set; }

	public bool IsError => !IsSuccess;

	public T Payload { get; set; }

	public static VoidResult<T> Error(T payload)
		=> new(false, payload);

	public static VoidResult<T> Success()
		=> new(true);

	public bool IsSuccessAnd(Func<bool> op)
		=> IsSuccess && op();

	public async Task<bool> AsyncIsSuccessAnd(Func<Task<bool>> op)
		=> IsSuccess && await op();

	/// <summary>
	/// Attaches a success value; an error keeps its payload as ErrorPayload.
	/// </summary>
	public Result<TSuccess, T> WithValue<TSuccess>(TSuccess success)
		=> IsSuccess
			? Result<TSuccess, T>.Success(success)
			: Result<TSuccess, T>.Error(Payload);

	public Result Erase()
		=> IsSuccess
			? Result.Success()
			: Result.Error();

	public VoidResult<TNew> MapError<TNew>(Func<T, TNew> op)
		=> !IsSuccess
			? VoidResult<TNew>.Error(op(Payload))
			: VoidResult<TNew>.Success();

	/// <summary>
	/// Unlike MapError, op takes no argument, so the current error value is not passed to it.
	/// </summary>
	public async Task<VoidResult<TNew>> AsyncMapError<TNew>(Func<Task<TNew>> op)
		=> IsSuccess
			? VoidResult<TNew>.Success()
			: VoidResult<TNew>.Error(await op());

	public Result<TNew, T> And<TNew>(Result<TNew, T> res)
		=> And(() => res);

	public VoidResult<T> And(VoidResult<T> res)
		=> And(() => res);

	public Result<TNew, T> And<TNew>(Func<Result<TNew, T>> op)
		=> !IsSuccess
			? Result<TNew, T>.Error(Payload)
			: op();

	public VoidResult<T> And(Func<VoidResult<T>> op)
		=> !IsSuccess
			? this
			: op();

	public async Task<Result<TSuccess, T>> AsyncAnd<TSuccess>(Func<Task<Result<TSuccess, T>>> op)
		=> IsSuccess
			? await op()
			: Result<TSuccess, T>.Error(Payload);

	public async Task<VoidResult<T>> AsyncAnd(Func<Task<VoidResult<T>>> op)
		=> IsSuccess
			? await op()
			: VoidResult<T>.Error(Payload);

	public TNew MapOr<TNew>(TNew defaultValue, Func<TNew> op)
		=> MapOr(_ => defaultValue, op);

	/// <summary>
	/// Unlike Result&lt;T&gt;.MapOr, defaultValue runs only on error, and it receives the error
	/// payload.
	/// </summary>
	public TNew MapOr<TNew>(Func<T, TNew> defaultValue, Func<TNew> op)
		=> !IsSuccess
			? defaultValue(Payload)
			: op();

	public Task<TNew> AsyncMapOr<TNew>(TNew defaultValue, Func<Task<TNew>> op)
		=> AsyncMapOr(_ => Task.FromResult(defaultValue), op);

	public async Task<TNew> AsyncMapOr<TNew>(Func<T, Task<TNew>> defaultValue, Func<Task<TNew>> op)
		=> IsSuccess
			? await op()
			: await defaultValue(Payload);

	public VoidResult<T> Or(VoidResult<T> res)
		=> !IsSuccess
			? res
			: VoidResult<T>.Success();

	public VoidResult<T> Or(Func<VoidResult<T>> op)
		=> !IsSuccess
			? op()
			: VoidResult<T>.Success();

	public async Task<VoidResult<T>> AsyncOr(Func<Task<VoidResult<T>>> op)
		=> IsSuccess
			? VoidResult<T>.Success()
			: await op();

	/// <summary>
	/// Exactly one delegate runs, and onError receives the error payload.
	/// </summary>
	public TResult Match<TResult>(Func<TResult> onSuccess, Func<T, TResult> onError)
		=> !IsSuccess
			? onError(Payload)
			: onSuccess();
}
